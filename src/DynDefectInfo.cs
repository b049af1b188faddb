/*
 * Holds the settings of one dynamic-threshold defect check and lets a property grid edit them. The
 * attributes on each property set its grid group, label, description, and whether it is shown or
 * read-only. The converter makes the object expand into its properties and shows it as one line of
 * eight "label:value" fields joined by commas. Typing into that line parses it back into a new
 * object, and the other fields are copied from the object being edited. ConvertTo and ConvertFrom
 * must keep the same field order, because parsing finds each field by position and not by its
 * label.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace Brivono.Algorithm.CSP
{
    /// <summary>
    /// The attribute ties the class to the converter below, so a property grid shows the one-line
    /// summary and the expandable members.
    /// </summary>
    [TypeConverter(typeof(DynDefectInfoConverter))]
    public class DynDefectInfo
    {

        /// <summary>
        /// Hidden from the grid, yet id is still the first field of the summary line and is parsed
        /// back from it.
        /// </summary>
        [Category("1基本信息")]
        [Description("缺陷序号，只读且唯一")]
        [DisplayName("序号")]
        [ReadOnly(true)]
        [Browsable(false)]
        public int id { get; set; }


        [Category("1基本信息")]
        [Description("对应要检测区域编号,不可轻易修改")]
        [DisplayName("区域编号")]
        [Browsable(false)]
        public int regionid { get; set; }

        [Category("1基本信息")]
        [Description("启用动态，使用动态阈值方式检测")]
        [DisplayName("启用动态")]
        [Browsable(true)]
        public bool enabled { get; set; }

        [Category("1基本信息")]
        [Description("要检测的缺陷是暗或亮")]
        [DisplayName("缺陷对比")]
        [Browsable(true)]
        public DefectContrast contrast { get; set; }

        [Category("3动态方法")]
        [Description("动态方法的类型，Mean—均值法，Median—中值法，Gray—灰度形态法，Standard—标准差法")]
        [DisplayName("方法类型")]
        [Browsable(true)]
        public FunType funtype { get; set; }

        [Category("3动态方法")]
        [Description("预处理滤波器宽度")]
        [DisplayName("矩阵宽度")]
        [Browsable(true)]
        public int matrixwidth { get; set; }

        [Category("3动态方法")]
        [Description("预处理滤波器高度")]
        [DisplayName("矩阵高度")]
        [Browsable(true)]
        public int matrixheight { get; set; }

        [Category("3动态方法")]
        [Description("按此像素大小对相邻缺陷连接")]
        [DisplayName("缺陷连接")]
        [Browsable(true)]
        public double closevalue { get; set; }

        [Category("3动态方法")]
        [Description("按此像素大小对相邻缺陷断开")]
        [DisplayName("缺陷断开")]
        [Browsable(true)]
        public double openvalue { get; set; }

        [Category("3动态方法")]
        [Description("面积大于此值被选出")]
        [DisplayName("面积下限")]
        [Browsable(true)]
        public double area { get; set; }
        [Category("3动态方法")]
        [Description("缺陷数量大于此值被选出")]
        [DisplayName("最小数量")]
        [Browsable(true)]
        public int num1 { get; set; }

        [Category("3动态方法")]
        [Description("区域边缘缩进，防止误判")]
        [DisplayName("缩进")]
        [Browsable(true)]
        public int erovalue { get; set; }

        [Category("1基本信息")]
        [Description("代表按此算法检出时的缺陷类型")]
        [DisplayName("缺陷类型")]
        [Browsable(true)]
        public int defectID { get; set; }

        /// <summary>
        /// This text is written into the summary line unchanged and read back as the span between a
        /// colon and the next comma, so a name holding either character shifts every field after
        /// it.
        /// </summary>
        [Category("1基本信息")]
        [Description("代表按此算法检出时的缺陷类型")]
        [DisplayName("缺陷名称")]
        [Browsable(true)]
        [ReadOnly(true)]
        public string defectClass { get; set; }

        /// <summary>
        /// Initializers such as this one give the values that a new object keeps when ConvertFrom
        /// has no edited object to copy.
        /// </summary>
        [Category("1基本信息")]
        [Description("区域转换的模板序号0~1")]
        [DisplayName("模板序号")]
        [Browsable(true)]
        public int modelChannel { get; set; } = 1;

        [Category("1基本信息")]
        [Description("检测通道1~4,指相机第n次拍到的照片")]
        [DisplayName("检测通道")]
        public int imgchannel { get; set; } = 1;

        [Category("1基本信息")]
        [Description("如果是彩色图片，则区分颜色空间")]
        [DisplayName("图片空间")]
        public ImageSpace imgSpace { get; set; } = ImageSpace.原始;

        /// <summary>
        /// The threshold is stored as a long with a default of 12.
        /// </summary>
        [Category("3动态方法")]
        [Description("灰度差,标准值为12，调大宽松")]
        [DisplayName("动态阈值")]
        [Browsable(true)]
        public long threfun { get; set; } = 12;

        [Category("3动态方法")]
        [Description("计算缺陷面积比例时作为标准值")]
        [DisplayName("标准电极面积")]
        [Browsable(true)]
        public double areastd { get; set; } = 0;

        [Category("3动态方法")]
        [Description("计算缺陷面积与标准值比例并输出")]
        [DisplayName("输出结果比例")]
        [Browsable(true)]
        public bool outputrate { get; set; } = false;

        /// <summary>
        /// The default upper bound of 999999 is the last field of the summary line.
        /// </summary>
        [Category("3动态方法")]
        [Description("面积大于此值被选出")]
        [DisplayName("面积上限")]
        [Browsable(true)]
        public double areaUp { get; set; } = 999999;
    }

    /// <summary>
    /// Turning to a string and parsing from a string are added here; every other conversion is left
    /// to the base converter.
    /// </summary>
    public class DynDefectInfoConverter : ExpandableObjectConverter
    {
        /// <summary>
        /// Reports that conversion to the one-line string is supported; ConvertTo writes it.
        /// </summary>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(string))
                return true;
            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            // Any other value or destination type goes to the base converter unchanged.
            if (destinationType == typeof(string) && value is DynDefectInfo)
            {
                DynDefectInfo info = (DynDefectInfo)value;
                // The numbers are written in the invariant culture, so a comma decimal mark never
                // adds a separator to the line; ConvertFrom parses them the same way.
                return FormattableString.Invariant($"序号:{info.id},启用:{info.enabled},区域序号:{info.regionid},缺陷类型:{info.defectID},缺陷名称:{info.defectClass},模板序号:{info.modelChannel},面积下限:{info.area},面积上限:{info.areaUp}");
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
                return true;
            return base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        /// ConvertFrom mirrors ConvertTo: it finds the eight values by position in the line and
        /// ignores the labels before each colon.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            if (value is string)
            {
                try
                {
                    string s = (string)value;
                    // The first colon and the first comma bound the id value. A line with neither
                    // is passed straight to the base converter.
                    int startIndex1 = s.IndexOf(':');
                    int endIndex1 = s.IndexOf(',');
                    if (startIndex1 != -1 && endIndex1 != -1)
                    {
                        string strID = s.Substring(startIndex1 + 1, endIndex1 - startIndex1 - 1);
                        // Each later field is found by searching for the next colon and comma
                        // after the previous comma. For "序号:3,启用:True," the first colon is at 2
                        // and the comma at 4, giving Substring(3, 1) = "3". The next search starts
                        // at 5, finds the colon at 7 and the comma at 12, and gives Substring(8,
                        // 4) = "True".
                        startIndex1 = s.IndexOf(':', endIndex1 + 1);
                        endIndex1 = s.IndexOf(',', endIndex1 + 1);
                        // ConvertTo writes the bool as "True" or "False", which bool.Parse accepts
                        // without regard to case.
                        string strENABLE = s.Substring(startIndex1 + 1, endIndex1 - startIndex1 - 1);
                        startIndex1 = s.IndexOf(':', endIndex1 + 1);
                        endIndex1 = s.IndexOf(',', endIndex1 + 1);
                        string strRegionID = s.Substring(startIndex1 + 1, endIndex1 - startIndex1 - 1);
                        startIndex1 = s.IndexOf(':', endIndex1 + 1);
                        endIndex1 = s.IndexOf(',', endIndex1 + 1);
                        string strDefectID = s.Substring(startIndex1 + 1, endIndex1 - startIndex1 - 1);
                        startIndex1 = s.IndexOf(':', endIndex1 + 1);
                        endIndex1 = s.IndexOf(',', endIndex1 + 1);
                        string strDefectClass = s.Substring(startIndex1 + 1, endIndex1 - startIndex1 - 1);
                        startIndex1 = s.IndexOf(':', endIndex1 + 1);
                        endIndex1 = s.IndexOf(',', endIndex1 + 1);
                        string strModelChannel = s.Substring(startIndex1 + 1, endIndex1 - startIndex1 - 1);
                        startIndex1 = s.IndexOf(':', endIndex1 + 1);
                        endIndex1 = s.IndexOf(',', endIndex1 + 1);
                        string strArea = s.Substring(startIndex1 + 1, endIndex1 - startIndex1 - 1);
                        startIndex1 = s.IndexOf(':', endIndex1 + 1);
                        endIndex1 = s.IndexOf(',', endIndex1 + 1);
                        // The area upper bound is the last field and has no trailing comma.
                        if (endIndex1 == -1) endIndex1 = s.Length;
                        // If the line has fewer fields than expected, a search returns -1.
                        // Substring then throws, or Parse fails, and the catch below handles it.
                        string strAreaUp = s.Substring(startIndex1 + 1, endIndex1 - startIndex1 - 1);

                        // The fields the text does not carry keep the edited object's values: a copy
                        // of it when the property grid gives it, else the property defaults.
                        DynDefectInfo info = context?.PropertyDescriptor?.GetValue(context.Instance) is DynDefectInfo old ? DeepCopyHelper.DeepCopyWithXmlSerializer(old) : new DynDefectInfo();
                        // A format or overflow failure in any of these Parse calls leaves the copy
                        // half-filled, but it is thrown away because control jumps to the catch.
                        info.id = int.Parse(strID);
                        info.enabled = bool.Parse(strENABLE);
                        info.regionid = int.Parse(strRegionID);
                        info.defectID = int.Parse(strDefectID);
                        info.defectClass = strDefectClass;
                        info.modelChannel = int.Parse(strModelChannel);
                        // Both doubles are parsed in the invariant culture to match how ConvertTo
                        // wrote them. That way "12.5" reads the same on any machine.
                        info.area = double.Parse(strArea, System.Globalization.CultureInfo.InvariantCulture);
                        info.areaUp = double.Parse(strAreaUp, System.Globalization.CultureInfo.InvariantCulture);

                        return info;
                    }
                }
                catch (Exception ex)
                {
                    // The log entry keeps the rejected text and the full exception, and then the
                    // base converter is asked to do the conversion.
                    AppLog.Error($"无法将“{value}”转换为DynDefectInfo类型。" + ex.ToString());
                }

                // After a failure, no partial object is returned. The result is whatever the base
                // converter does with a string.
                return base.ConvertFrom(context, culture, value);
            }

            return base.ConvertFrom(context, culture, value);
        }
    }
}
