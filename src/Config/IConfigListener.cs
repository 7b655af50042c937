using System;
using LoRa.Configure.Model;

namespace LoRa.Configure.Config
{
    /// <summary>
    /// Told by the protocol of each setting read and of each write's result.
    /// </summary>
    public interface IConfigListener
    {
        /// <summary>
        /// 读配置结果
        /// </summary>
        /// <param name="commandID">命令符ID</param>
        /// <param name="command">读到的命令，失败时为 null</param>
        void OnReadConfig(String commandID, Command command);

        /// <summary>
        /// 写配置结果
        /// </summary>
        /// <param name="commandID">命令符ID</param>
        /// <param name="status">是否成功</param>
        /// <param name="data">附加数据</param>
        void OnWriteConfig(String commandID, bool status, String data);
    }
}
