/*
 * Builds the protocol handler for a type name, giving it the serial port and listener.
 */
using LoRa.Configure.Config.Protocol;
using WXJ.SerialPort;

namespace LoRa.Configure.Config
{
    public class ConfigFactory
    {
        public static IConfigBase GetConfigInstantiation(string typeName, SerialPortServer serialPort, IConfigListener listener)
        {
            if (typeName == "LoRa")
                return new Protocol.LoRa(serialPort, listener);
            // Any other name, compared case-sensitively, gives null.
            return null;
        }
    }
}
