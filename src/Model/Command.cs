using System;

namespace LoRa.Configure.Model
{
    /// <summary>
    /// One gateway setting: its ID, its name, the frame that is sent for it ("$$$$$$" standing
    /// where the password goes) and the status of its last write.
    /// </summary>
    public class Command
    {
        public int ID { get; set; }

        public String CommandID { get; set; }

        public String CommandName { get; set; }

        /// <summary>
        /// The frame to send; changed only through ModifyCommandContent.
        /// </summary>
        public String CommandContent { get; private set; }

        /// <summary>
        /// A ConfigStatus value; changed only through ModifyStatus.
        /// </summary>
        public int Status { get; private set; }

        /// <summary>
        /// True when a reply from the device is awaited; only a raw frame sets it false.
        /// </summary>
        public bool IsResponse { get; set; } = true;

        /// <summary>
        /// 修改命令内容
        /// </summary>
        /// <param name="content">命令内容</param>
        public void ModifyCommandContent(String content)
        {
            CommandContent = content;
        }

        /// <summary>
        /// 修改执行状态
        /// </summary>
        /// <param name="status">ConfigStatus 的值</param>
        public void ModifyStatus(int status)
        {
            Status = status;
        }
    }
}
