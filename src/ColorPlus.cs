/*
 * Holds editable threshold settings for image inspection. ColorPlus keeps a lower and an upper
 * grey bound for each of seven channels. SpaceLogic picks a multi-space mode, a channel space and
 * a difference value. The Category, DisplayName and Description attributes give each property its
 * group, label and help text in a property grid.
 */
using System.ComponentModel;

namespace Brivono.Algorithm.CSP
{
    /// <summary>
    /// 阈值说明
    /// </summary>
    public class ColorPlus
    {
        /// <summary>
        /// Each channel uses a Down/Up pair, and every pair defaults to the band 50 to 100. No code
        /// here keeps a lower bound at or below its upper bound.
        /// </summary>
        [Category("基本信息"), DisplayName("红色空间灰度下限")
        , Description("红色空间灰度下限")]
        public double threDownR { get; set; } = 50;

        [Category("基本信息"), DisplayName("红色空间灰度下限")
        , Description("红色空间灰度下限")]
        public double threUpR { get; set; } = 100;

        [Category("基本信息"), DisplayName("绿色空间灰度下限")
        , Description("绿色空间灰度下限")]
        public double threDownG { get; set; } = 50;

        [Category("基本信息"), DisplayName("绿色空间灰度下限")
        , Description("绿色空间灰度下限")]

        public double threUpG { get; set; } = 100;

        [Category("基本信息"), DisplayName("蓝色空间灰度下限")
        , Description("蓝色空间灰度下限")]
        public double threDownB { get; set; } = 50;

        [Category("基本信息"), DisplayName("蓝色空间灰度下限")
        , Description("蓝色空间灰度下限")]
        public double threUpB { get; set; } = 100;

        [Category("基本信息"), DisplayName("色调空间灰度下限")
        , Description("色调空间灰度下限")]
        public double threDownH { get; set; } = 50;

        [Category("基本信息"), DisplayName("色调空间灰度下限")
        , Description("色调空间灰度下限")]
        public double threUpH { get; set; } = 100;

        [Category("基本信息"), DisplayName("饱和度空间灰度下限")
        , Description("饱和度空间灰度下限")]
        public double threDownS { get; set; } = 50;

        [Category("基本信息"), DisplayName("饱和度空间灰度下限")
        , Description("饱和度空间灰度下限")]
        public double threUpS { get; set; } = 100;

        [Category("基本信息"), DisplayName("明度空间灰度下限")
        , Description("明度空间灰度下限")]
        public double threDownV { get; set; } = 50;

        [Category("基本信息"), DisplayName("明度空间灰度下限")
        , Description("明度空间灰度下限")]
        public double threUpV { get; set; } = 100;

        /// <summary>
        /// The Custom pair follows the same pattern as the colour channels and has the same
        /// defaults, so a new ColorPlus starts with all seven bands equal.
        /// </summary>
        [Category("基本信息"), DisplayName("自定义空间灰度下限")
        , Description("自定义空间灰度下限")]
        public double threDownCustom { get; set; } = 50;

        [Category("基本信息"), DisplayName("自定义空间灰度下限")
        , Description("自定义空间灰度下限")]
        public double threUpCustom { get; set; } = 100;
    }

    /// <summary>
    /// 阈值说明
    /// </summary>
    public class SpaceLogic
    {
        /// <summary>
        /// Starts as LogicType.不启用. The setter accepts any enum value, and imageSpace below does
        /// the same, so nothing here enforces the restriction its description states.
        /// </summary>
        [Category("2静态方法"), DisplayName("启用模式"), Browsable(true)
            , Description("多空间判断")]
        public LogicType logicType { get; set; } = LogicType.不启用;


        [Category("2静态方法"), DisplayName("空间通道"), Browsable(true)
           , Description("多空间判断，不可为原始")]
        public ImageSpace imageSpace { get; set; } = ImageSpace.灰度;


        /// <summary>
        /// Integer difference value with a default of 5. No range check is applied when it is set.
        /// </summary>
        [Category("2静态方法"), DisplayName("通道1差异值"), Browsable(true)
           , Description("多通道判断")]
        public int logicvalue { get; set; } = 5;

    }
}
