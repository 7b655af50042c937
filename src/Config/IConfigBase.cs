/*
 * Defines the base class that protocol handlers extend. Subclasses parse serial data and read or
 * write configuration. The shared command list lets callers look up a command by its ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LoRa.Configure.Model;

namespace LoRa.Configure.Config
{
    public abstract class IConfigBase
    {
        public String Password { get; set; }

        /// <summary>
        /// GetCommand searches this list, so it must be filled before lookups can find anything.
        /// </summary>
        public List<Command> CommandList { get; set; }

        /// <summary>
        /// 数据分析处理协议
        /// </summary>
        /// <param name="data">串口接收到要被处理的数据</param>
        public abstract void Analysis(string data);

        /// <summary>
        /// 读主配置
        /// </summary>
        public abstract void ReadConfig();

        /// <summary>
        /// 根据命令符读配置
        /// </summary>
        /// <param name="commandID">命令符ID</param>
        public abstract void ReadConfig(string commandID);

        /// <summary>
        /// 获取单个命令对象
        /// </summary>
        /// <param name="commandId">命令标识</param>
        public Command GetCommand(String commandId)
        {
            try
            {
                // When IDs repeat, the first match wins. If nothing matches, or the list is null,
                // the exception is caught and null is returned.
                return CommandList.Where(a => a.CommandID == commandId).First();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// 写配置
        /// </summary>
        /// <param name="command">命令</param>
        public abstract void WriteConfig(Command command);




    }
}
