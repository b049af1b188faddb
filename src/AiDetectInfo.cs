using System.Collections.Generic;
using System.ComponentModel;

namespace Brivono.Algorithm.CSP
{
    /// <summary>
    /// AI检测所需的数据结构
    /// </summary>
    [TypeConverter(typeof(AiDetectInfoConverter))]
    public class AiDetectInfo
    {
        /// <summary>
        /// 是否启用Ai检测
        /// </summary>
        [Category("参数信息")]
        [Description("是否启用ai检测")]
        [DisplayName("启用")]
        [Browsable(true)]
        public bool enabled { get; set; } = false;

        /// <summary>
        /// AI检测所用的模型
        /// </summary>
        [Category("参数信息")]
        [Description("AI检测所选模型")]
        [DisplayName("模型id")]
        public int modelID { get; set; } = 0;

        /// <summary>
        /// 光源通道，可多选
        /// </summary>
        [Category("参数信息")]
        [Description("光源通道，可多选")]
        [DisplayName("光源通道")]
        [Browsable(true)]
        public List<int> LightID { get; set; } = new List<int>();
    }
}
