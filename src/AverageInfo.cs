/*
 * Holds the settings of a mean-based check and gives them a one-line text form in a property grid.
 * The settings are an on switch, an image channel, a colour space, a defect type, two thresholds,
 * two area limits, a count and two shrink sizes. AverageInfoConverter is bound to the class
 * through TypeConverterAttribute and derives from ExpandableObjectConverter, so the grid still
 * shows every property as an expandable child while the collapsed row shows the text from
 * ConvertTo. When that row is edited, ConvertFrom walks the same text pair by pair and builds a
 * new AverageInfo. The two methods therefore share one positional format of eleven "label:value"
 * pairs joined by commas, and neither reads the labels.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Brivono.Algorithm.CSP
{
    /// <summary>
    /// 均值检测
    /// </summary>
    [TypeConverter(typeof(AverageInfoConverter))]//强制调用
    public class AverageInfo
    {
        /// <summary>
        /// 是否启用
        /// </summary>
        [Category("参数信息")]
        [Description("是否启用，")]
        [DisplayName("启用")]
        [Browsable(true)]//是否在属性框可见
        public bool enabled { get; set; }
        /// <summary>
        /// 检测通道
        /// </summary>
        [Category("参数信息")]
        [Description("检测通道1~3,指相机第n次拍到的照片")]//关于此属性的说明提示
        [DisplayName("检测通道")]//属性余框里面的名称
        public int imgchannel { get; set; } = 1;
        /// <summary>
        /// 颜色空间类型
        /// </summary>
        [Category("1基本信息")]
        [Description("如果是彩色图片，则区分颜色空间")]//关于此属性的说明提示
        [DisplayName("图片空间")]//属性余框里面的名称
        public ImageSpace imgSpace { get; set; } = ImageSpace.原始;

        /// <summary>
        /// 检出缺陷类型
        /// </summary>
        [Category("1基本信息")]
        [Description("代表按此算法检出时的缺陷类型")]//关于此属性的说明提示
        [DisplayName("缺陷类型")]//属性余框里面的名称
        [Browsable(true)]
        public DefectType defect { get; set; }
        /// <summary>
        /// 高阈值
        /// </summary>
        [Category("参数信息")]
        [Description("查找比均值高的范围")]//关于此属性的说明提示
        [DisplayName("高阈值")]//属性余框里面的名称
        [Browsable(true)]//是否在属性框可见
        public int lowthreshold { get; set; }
        /// <summary>
        /// 低阈值
        /// </summary>
        [Category("参数信息")]
        [Description("查找比均值低的范围")]//关于此属性的说明提示
        [DisplayName("低阈值")]//属性余框里面的名称
        [Browsable(true)]//是否在属性框可见
        public int highthreshold { get; set; }
        /// <summary>
        /// 大区域面积值
        /// </summary>
        [Category("参数信息")]
        [Description("大块区域的最小面积")]//关于此属性的说明提示
        [DisplayName("大面积")]//属性余框里面的名称
        [Browsable(true)]//是否在属性框可见
        public int area { get; set; }
        /// <summary>
        /// 小区域面积值
        /// </summary>
        [Category("参数信息")]
        [Description("小块区域的最小面积")]//关于此属性的说明提示
        [DisplayName("小面积")]//属性余框里面的名称
        [Browsable(true)]//是否在属性框可见
        public int areasmall { get; set; }
        /// <summary>
        /// 小区域个数阈值
        /// </summary>
        [Category("参数信息")]
        [Description("小块区域的最小个数")]//关于此属性的说明提示
        [DisplayName("数量")]//属性余框里面的名称
        [Browsable(true)]//是否在属性框可见
        public int numsmall { get; set; }
        /// <summary>
        /// 收缩宽度
        /// </summary>
        [Category("参数信息")]
        [Description("防止误判往内收缩宽度值")]//关于此属性的说明提示
        [DisplayName("收缩宽度")]//属性余框里面的名称
        [Browsable(true)]//是否在属性框可见
        public int erowidth { get; set; }
        /// <summary>
        /// 收缩高度
        /// </summary>
        [Category("参数信息")]
        [Description("防止误判往内收缩宽度值")]//关于此属性的说明提示
        [DisplayName("收缩高度")]//属性余框里面的名称
        [Browsable(true)]//是否在属性框可见
        public int eroheight { get; set; }
    }

    /// <summary>
    /// 自定义属性格式转换
    /// </summary>
    public class AverageInfoConverter : ExpandableObjectConverter
    {
        /// <summary>
        /// 重写：是否支持传入类型的转换
        /// </summary>
        /// <param name="context"></param>
        /// <param name="destinationType"></param>
        /// <returns></returns>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            // Only formatting to string is handled by ConvertTo.
            if (destinationType == typeof(string)) return true;
            return base.CanConvertTo(context, destinationType);
        }

        /// <summary>
        /// 重写：是否支持自定义类型的转换
        /// </summary>
        /// <param name="context"></param>
        /// <param name="sourceType"></param>
        /// <returns></returns>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // Accepting string is what makes the one-line text editable in the grid.
            if (sourceType == typeof(string))
                return true;
            else
                return base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        /// 自定义属性值：自定义拼接格式内容显示
        /// </summary>
        /// <param name="context"></param>
        /// <param name="culture"></param>
        /// <param name="value"></param>
        /// <param name="destinationType"></param>
        /// <returns></returns>
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value,
                Type destinationType)
        {
            // Both tests are needed before the cast: a null value or an object of another type
            // goes to the base converter instead, which turns null into an empty string.
            if (destinationType == typeof(string) && value is AverageInfo)
            {
                // Each value uses its plain ToString form. A bool gives True or False and an enum
                // gives its member name, and the Parse calls in ConvertFrom accept both forms
                // back.
                AverageInfo objvalue = (AverageInfo)value;
                // The order and separators here must stay in step with ConvertFrom's positional
                // parse. The low and high labels show the properties whose names are swapped against
                // their display names.
                return "启用:" + objvalue.enabled.ToString()
                    + ",检测通道:" + objvalue.imgchannel.ToString()
                    + ",图片空间:" + objvalue.imgSpace.ToString()
                    + ",缺陷类型:" + objvalue.defect.ToString()
                    + ",低阈值:" + objvalue.lowthreshold.ToString()
                    + ",高阈值:" + objvalue.highthreshold.ToString()
                    + ",大面积:" + objvalue.area.ToString()
                    + ",小面积:" + objvalue.areasmall.ToString()
                    + ",数量:" + objvalue.numsmall.ToString()
                    + ",收缩宽度:" + objvalue.erowidth.ToString()
                    + ",收缩高度:" + objvalue.eroheight.ToString();
            }//if
            // Requests for other target types, or for values that are not an AverageInfo, are
            // answered by ExpandableObjectConverter.
            return base.ConvertTo(context, culture, value, destinationType);
        }

        /// <summary>
        /// 自定义属性，自定义文本赋值
        /// </summary>
        /// <param name="context"></param>
        /// <param name="culture"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            // Input that is not a string, or a string with no colon or no comma at all, skips the
            // parse and reaches the base converter, which throws NotSupportedException for a
            // string.
            if (value is string)
            {
                //取出自定义属性中己经自定义的几个属性值
                string input = (string)value;
                int startpos = input.IndexOf(':');//冒号位置
                int endpos = input.IndexOf(",");
                // This test covers only the first pair; the later searches are not checked for -1.
                if (startpos != -1 && endpos != -1)
                {
                    // Worked example: for text starting "启用:True,检测通道:1," the colon is at index 2
                    // and the comma at 7, so the value starts at 3 and is 7 - 2 - 1 = 4 characters
                    // long, giving "True".
                    string p_enabled = input.Substring(startpos + 1, endpos - startpos - 1);
                    // Both searches start one past the comma that ended the previous value, so the
                    // colon of the next label is found rather than one already passed. A label
                    // must hold no ASCII colon, and no label or value may hold an ASCII comma, or
                    // the pairs after it shift.
                    startpos = input.IndexOf(':', endpos + 1);//冒号位置
                    endpos = input.IndexOf(',', endpos + 1);
                    // Continuing the example, "检测通道:1," has its colon at 12 and its comma at 14,
                    // giving Substring(13, 1) = "1". If a middle pair is missing its comma, the
                    // length goes negative and Substring throws ArgumentOutOfRangeException.
                    string p_imgchannel = input.Substring(startpos + 1, endpos - startpos - 1);

                    startpos = input.IndexOf(':', endpos + 1);//冒号位置
                    endpos = input.IndexOf(',', endpos + 1);
                    // The colour space and defect type are kept as raw text here and only turned
                    // into enum values when the object is built.
                    string p_imgSpace = input.Substring(startpos + 1, endpos - startpos - 1);

                    startpos = input.IndexOf(':', endpos + 1);//冒号位置
                    endpos = input.IndexOf(',', endpos + 1);
                    string p_type = input.Substring(startpos + 1, endpos - startpos - 1);

                    startpos = input.IndexOf(':', endpos + 1);//冒号位置
                    endpos = input.IndexOf(',', endpos + 1);
                    // Values are taken by position and not by label, so the fifth value always
                    // goes to lowthreshold and the sixth to highthreshold.
                    string p_lowthreshold = input.Substring(startpos + 1, endpos - startpos - 1);
                                        
                    startpos = input.IndexOf(':', endpos + 1);//冒号位置
                    endpos = input.IndexOf(',', endpos + 1);
                    string p_highthreshold = input.Substring(startpos + 1, endpos - startpos - 1);
                    
                    startpos = input.IndexOf(':', endpos + 1);//冒号位置
                    endpos = input.IndexOf(',', endpos + 1);
                    string p_area = input.Substring(startpos + 1, endpos - startpos - 1);

                    startpos = input.IndexOf(':', endpos + 1);//冒号位置
                    endpos = input.IndexOf(',', endpos + 1);
                    string p_areasmall = input.Substring(startpos + 1, endpos - startpos - 1);
                    
                    startpos = input.IndexOf(':', endpos + 1);//冒号位置
                    endpos = input.IndexOf(',', endpos + 1);
                    string p_numsmall = input.Substring(startpos + 1, endpos - startpos - 1);
                    
                    startpos = input.IndexOf(':', endpos + 1);//冒号位置
                    endpos = input.IndexOf(',', endpos + 1);
                    string p_erowidth = input.Substring(startpos + 1, endpos - startpos - 1);
                    
                    startpos = input.IndexOf(':', endpos + 1);//冒号位置
                    endpos = input.IndexOf(',', endpos + 1);
                    // Only the last pair may end without a comma. There the end of the string is
                    // used, so "…,收缩高度:5" yields "5". If a comma does follow, anything after it is
                    // ignored.
                    if (endpos == -1) endpos = input.Length;
                    string p_eroheight = input.Substring(startpos + 1, endpos - startpos - 1);

                    // Every value is parsed only after all pieces have been cut out. A bad value
                    // therefore throws before any object is returned: FormatException or
                    // OverflowException from int.Parse, FormatException from bool.Parse, or
                    // ArgumentException from Enum.Parse for an unknown name. A new instance is
                    // returned; the object being edited is not changed.
                    return new AverageInfo()
                    {
                        enabled = bool.Parse(p_enabled),
                        imgchannel = int.Parse(p_imgchannel),
                        imgSpace = (ImageSpace)Enum.Parse(typeof(ImageSpace), p_imgSpace),
                        defect = (DefectType)Enum.Parse(typeof(DefectType), p_type),
                        lowthreshold = int.Parse(p_lowthreshold),
                        highthreshold = int.Parse(p_highthreshold),
                        area = int.Parse(p_area),
                        areasmall = int.Parse(p_areasmall),
                        numsmall = int.Parse(p_numsmall),
                        eroheight = int.Parse(p_eroheight),
                        erowidth = int.Parse(p_erowidth),
                    };
                }
            }
            // Reached for non-string input and for strings that fail the first colon-and-comma
            // test.
            return base.ConvertFrom(context, culture, value);
        }
    }
}
