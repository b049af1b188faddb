/*
 * Holds the settings of a dark broken-line check and shows them as one line of text in a property
 * grid. They cover an on switch, a defect id and name, the image channel and colour space, a
 * template index, the contrast kind, grey-level mode and limits, the minimum line length, open and
 * close values, gap distances, a length ratio and the allowed break counts. DarkSplitInfoConverter
 * is bound through TypeConverterAttribute and derives from ExpandableObjectConverter, so child
 * properties stay expandable under the summary row. ConvertTo writes twenty-two "label:value"
 * pairs joined by commas, one for every property, including isconnect, which is hidden from the
 * grid. ConvertFrom reads them back by position, parses each value and returns a new
 * DarkSplitInfo.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Brivono.Algorithm.CSP
{
    /// <summary>
    /// 暗瑕疵-断线断开
    /// </summary>
    [TypeConverter(typeof(DarkSplitInfoConverter))]//强制调用
    public class DarkSplitInfo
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
        /// 缺陷类型
        /// </summary>
        [Category("1基本信息")]
        [Description("代表按此算法检出时的缺陷类型")]
        [DisplayName("缺陷类型")]
        [Browsable(true)]//是否在属性框可见
        public int defectID { get; set; }
        /// <summary>
        /// 缺陷名称
        /// </summary>
        [Category("1基本信息")]
        [Description("代表按此算法检出时的缺陷类型")]
        [DisplayName("缺陷名称")]
        [Browsable(true)]//是否在属性框可见
        [ReadOnly(true)]
        public string defectClass { get; set; }
        /// <summary>
        /// 检测通道
        /// </summary>
        [Category("基本信息")]
        [Description("检测通道1~4,指相机第n次拍到的照片")]//关于此属性的说明提示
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
        /// 区域转换的模板序号0~1
        /// </summary>
        [Category("1基本信息")]
        [Description("区域转换的模板序号0~1")]
        [DisplayName("模板序号")]//属性余框里面的名称
        [Browsable(true)]//是否在属性框可见
        public int modelChannel { get; set; } = 1;
        /// <summary>
        /// 图像背景与缺陷部位灰度对比度
        /// </summary>
        [Category("1基本信息")]
        [Description("Fingure 为白色，则选择白缺陷反之则选择黑缺陷")]
        [DisplayName("对比度")]//属性余框里面的名称
        [Browsable(true)]//是否在属性框可见
        public DefectContrast contrast { get; set; } = DefectContrast.暗瑕疵;

        /// <summary>
        /// 断线上下是否连接断开计为1；是为1，反之没有线断开只计为0
        /// </summary>
        [Category("2参数信息")]
        [Description("缺陷部位灰度必须小于此值")]
        [DisplayName("是否连接")]
        [Browsable(false)]
        public bool isconnect { get; set; } = true;

        /// <summary>
        /// 0-手动灰度值，1-平均灰度值
        /// </summary>
        [Category("2参数信息")]
        [Description("0-手动灰度,1-平均灰度")]
        [DisplayName("线段检测方式")]
        [Browsable(true)]//是否在属性框可见
        public int thretype { get; set; } = 0;
        /// <summary>
        /// 灰度判断的阀值，手动下限
        /// </summary>
        [Category("2参数信息")]
        [Description("缺陷部位灰度必须大于此值")]
        [DisplayName("手动灰度下限")]
        [Browsable(true)]//是否在属性框可见
        public int thredown { get; set; } = 1;
        /// <summary>
        /// 灰度判断的阀值，手动上限
        /// </summary>
        [Category("2参数信息")]
        [Description("缺陷部位灰度必须小于此值")]
        [DisplayName("手动灰度上限")]
        [Browsable(true)]//是否在属性框可见
        public int threup { get; set; } = 100;

        /// <summary>
        /// 灰度判断的阀值，平均灰度相差值
        /// </summary>
        [Category("2参数信息")]
        [Description("缺陷部位灰度必须比参考区域灰度相差大于此值")]
        [DisplayName("平均灰度最小差")]
        [Browsable(true)]//是否在属性框可见
        public int threfun { get; set; } = 10;
        
        /// <summary>
        /// 灰度判断的阀值，参考灰度区域序
        /// </summary>
        [Category("2参数信息")]
        [Description("缺陷部位灰度必须小于此值")]//关于此属性的说明提示
        [DisplayName("参考灰度区域序号")]//属性余框里面的名称
        [Browsable(true)]//是否在属性框可见
        public int threfunid { get; set; } = 0;


        /// <summary>
        /// 判断暗线最小长度
        /// </summary>
        [Category("2参数信息")]
        [Description("提取出线段的最小外接矩形长度")]
        [DisplayName("线段最小长度")]
        [Browsable(true)]//是否在属性框可见
        public double area { get; set; } = 50;

        /// <summary>
        /// 判断断线的类型
        /// </summary>
        [Category("2参数信息")]
        [Description("断线Open值")]
        [DisplayName("断线断开值")]
        [Browsable(true)]//是否在属性框可见
        public double splitOpen { get; set; } = 1.5;
        /// <summary>
        /// 断线闭合值
        /// </summary>
        [Category("2参数信息")]
        [Description("断线Close值")]
        [DisplayName("断线连接值")]
        [Browsable(true)]//是否在属性框可见
        public double splitClose { get; set; } = 1.5;

        /// <summary>
        /// 分析断线的最小距离X向
        /// </summary>
        [Category("2参数信息")]
        [Description("允许断开的X方向最小距离")]//关于此属性的说明提示
        [DisplayName("最小断开距离X向")]//属性余框里面的名称
        [Browsable(true)]//是否在属性框可见
        public double splitLenX { get; set; } = 3;
        /// <summary>
        /// 分析断线的最小距离Y向
        /// </summary>
        [Category("2参数信息")]
        [Description("允许断开的Y方向最小距离")]//关于此属性的说明提示
        [DisplayName("最小断开距离Y向")]//属性余框里面的名称
        [Browsable(true)]//是否在属性框可见
        public double splitLenY { get; set; } = 3;


        /// <summary>
        /// 判断单条断线占整条线身的的比例
        /// </summary>
        [Category("2参数信息")]
        [Description("单条线段占当前区域总长度的最小比例")]
        [DisplayName("最小长度%")]
        [Browsable(true)]//是否在属性框可见
        public double splitRate { get; set; } = 90;

        /// <summary>
        /// 单条线允许断开的线段数
        /// </summary>
        [Category("2参数信息")]
        [Description("一条线上允许有几段线段，正常为1")]
        [DisplayName("单条断开数")]
        [Browsable(true)]//是否在属性框可见
        public int splitCount { get; set; } = 1;
        /// <summary>
        /// 所有线允许断开的总数-1
        /// </summary>
        [Category("2参数信息")]
        [Description("多条线段当中总共允许断开的条数，正常为0")]
        [DisplayName("总断开条数")]
        [Browsable(true)]//是否在属性框可见
        public int splitNum { get; set; } = 0;
        /// <summary>
        /// 是否要判断线段为闭合
        /// </summary>
        [Category("2参数信息")]
        [Description("是否要判断线段为闭合")]
        [DisplayName("是否闭合")]
        [Browsable(true)]//是否在属性框可见
        public bool needClose { get; set; } = false;
    }

    /// <summary>
    /// 自定义属性格式转换
    /// </summary>
    public class DarkSplitInfoConverter : ExpandableObjectConverter
    {
        /// <summary>
        /// 重写：是否支持传入类型的转换
        /// </summary>
        /// <param name="context"></param>
        /// <param name="destinationType"></param>
        /// <returns></returns>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            // ConvertTo formats only when the target is string and otherwise defers to the base
            // converter.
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
            // Answering true for string lets the grid accept typed text for the whole object and
            // pass it to ConvertFrom.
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
            // A null value, or any object that is not a DarkSplitInfo, skips the custom text and
            // goes to the base converter, which writes null as an empty string.
            if (destinationType == typeof(string) && value is DarkSplitInfo)
            {
                // For a new instance the text begins
                // "启用:False,检测通道:1,图片空间:原始,缺陷类型:0,缺陷名称:,模板序号:1,". defectClass starts as null and
                // concatenation writes nothing for it, which ConvertFrom later reads back as an
                // empty string.
                DarkSplitInfo objvalue = (DarkSplitInfo)value;
                // The field order and the "label:value" pairs split by commas are the exact
                // contract that ConvertFrom reads back by position, so any reorder, insert or
                // removal here must be mirrored there. Doubles are written in the invariant
                // culture, so a comma decimal separator never adds a field.
                return "启用:" + objvalue.enabled.ToString()
                    + ",检测通道:" + objvalue.imgchannel.ToString()
                    + ",图片空间:" + objvalue.imgSpace.ToString()
                    + ",缺陷类型:" + objvalue.defectID.ToString()
                    + ",缺陷名称:" + objvalue.defectClass
                    + ",模板序号:" + objvalue.modelChannel.ToString()
                    + ",对比度:" + objvalue.contrast.ToString()
                    + ",是否连接:" + objvalue.isconnect.ToString()
                    + ",检测方式:" + objvalue.thretype.ToString()
                    + ",灰度下限:" + objvalue.thredown.ToString()
                    + ",灰度上限:" + objvalue.threup.ToString()
                    + ",平均灰度:" + objvalue.threfun.ToString()
                    + ",参考灰度区域序号:" + objvalue.threfunid.ToString()
                    + ",最小面积:" + objvalue.area.ToString(System.Globalization.CultureInfo.InvariantCulture)
                    + ",断开:" + objvalue.splitOpen.ToString(System.Globalization.CultureInfo.InvariantCulture)
                    + ",连接:" + objvalue.splitClose.ToString(System.Globalization.CultureInfo.InvariantCulture)
                    + ",最小断开距离X向:" + objvalue.splitLenX.ToString(System.Globalization.CultureInfo.InvariantCulture)
                    + ",最小断开距离Y向:" + objvalue.splitLenY.ToString(System.Globalization.CultureInfo.InvariantCulture)
                    + ",最小长度%:" + objvalue.splitRate.ToString(System.Globalization.CultureInfo.InvariantCulture)
                    + ",单条断开数:" + objvalue.splitCount.ToString()
                    + ",总断开条数:" + objvalue.splitNum.ToString()
                    + ",闭合:" + objvalue.needClose.ToString();
            }//if
            // Other targets, and values of other types, get the behaviour of
            // ExpandableObjectConverter.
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
            // Values that are not strings, and strings lacking a colon or a comma, go to the base
            // converter, which throws NotSupportedException for a string.
            if (value is string)
            {
                //取出自定义属性中己经自定义的几个属性值
                string input = (string)value;
                // The first pair is searched from the start of the string; every later pair is
                // searched from just past the comma that ended the previous value.
                int startpos = input.IndexOf(':');//冒号位置
                int endpos = input.IndexOf(",");
                if (startpos != -1 && endpos != -1)
                {
                    // Worked example: in "启用:False,…" the colon is at index 2 and the comma at 8,
                    // so the value starts at 3 and is 8 - 2 - 1 = 5 characters long, giving
                    // "False".
                    string p_enabled = input.Substring(startpos + 1, endpos - startpos - 1);
                    // Starting past the previous comma makes this colon the one that ends the next
                    // label. Labels must hold no ASCII colon, and neither labels nor values may
                    // hold an ASCII comma, or every later pair lands in the wrong property.
                    startpos = input.IndexOf(':', endpos + 1);//冒号位置
                    endpos = input.IndexOf(',', endpos + 1);
                    // Continuing the example, "检测通道:1," puts the colon at 13 and the comma at 15,
                    // giving Substring(14, 1) = "1". A missing comma in any middle pair makes the
                    // length negative, and Substring throws ArgumentOutOfRangeException.
                    string p_imgchannel = input.Substring(startpos + 1, endpos - startpos - 1);

                    startpos = input.IndexOf(':', endpos + 1);//冒号位置
                    endpos = input.IndexOf(',', endpos + 1);
                    // The colour space comes out as the enum member name ConvertTo wrote, such as
                    // 原始 for a new instance.
                    string p_imgSpace = input.Substring(startpos + 1, endpos - startpos - 1);

                    startpos = input.IndexOf(':', endpos + 1);//冒号位置
                    endpos = input.IndexOf(',', endpos + 1);
                    // The defect value is an integer id, parsed later with int.Parse, although its
                    // label reads as a type.
                    string p_defectID = input.Substring(startpos + 1, endpos - startpos - 1);
                    
                    startpos = input.IndexOf(':', endpos + 1);//冒号位置
                    endpos = input.IndexOf(',', endpos + 1);
                    // With the default text "缺陷名称:," the comma follows the colon directly, so the
                    // length is 0 and the name becomes an empty string, not null.
                    string p_defectClass = input.Substring(startpos + 1, endpos - startpos - 1);
                    
                    startpos = input.IndexOf(':', endpos + 1);//冒号位置
                    endpos = input.IndexOf(',', endpos + 1);
                    string p_modelChannel = input.Substring(startpos + 1, endpos - startpos - 1);

                    startpos = input.IndexOf(':', endpos + 1);//冒号位置
                    endpos = input.IndexOf(',', endpos + 1);
                    // The contrast value is the enum member name, such as 暗瑕疵 for a new instance.
                    string p_contrast = input.Substring(startpos + 1, endpos - startpos - 1);
                    
                    startpos = input.IndexOf(':', endpos + 1);//冒号位置
                    endpos = input.IndexOf(',', endpos + 1);
                    // isconnect is not shown in the grid but is still carried in the text, so a
                    // value set in code survives a round trip.
                    string p_isconnect = input.Substring(startpos + 1, endpos - startpos - 1);

                    startpos = input.IndexOf(':', endpos + 1);//冒号位置
                    endpos = input.IndexOf(',', endpos + 1);
                    // The detection mode is kept as a plain integer; the text is not limited to 0
                    // or 1.
                    string p_thretype = input.Substring(startpos + 1, endpos - startpos - 1);

                    startpos = input.IndexOf(':', endpos + 1);//冒号位置
                    endpos = input.IndexOf(',', endpos + 1);
                    string p_thredown = input.Substring(startpos + 1, endpos - startpos - 1);

                    startpos = input.IndexOf(':', endpos + 1);//冒号位置
                    endpos = input.IndexOf(',', endpos + 1);
                    string p_threup = input.Substring(startpos + 1, endpos - startpos - 1);

                    startpos = input.IndexOf(':', endpos + 1);//冒号位置
                    endpos = input.IndexOf(',', endpos + 1);
                    string p_threfun = input.Substring(startpos + 1, endpos - startpos - 1);

                    startpos = input.IndexOf(':', endpos + 1);//冒号位置
                    endpos = input.IndexOf(',', endpos + 1);
                    string p_threfunid = input.Substring(startpos + 1, endpos - startpos - 1);

                    startpos = input.IndexOf(':', endpos + 1);//冒号位置
                    endpos = input.IndexOf(',', endpos + 1);
                    // This and the next five values are doubles written in the invariant culture,
                    // so the defaults appear as "50", "1.5", "1.5", "3", "3" and "90".
                    string p_area = input.Substring(startpos + 1, endpos - startpos - 1);

                    startpos = input.IndexOf(':', endpos + 1);//冒号位置
                    endpos = input.IndexOf(',', endpos + 1);
                    string p_splitOpen = input.Substring(startpos + 1, endpos - startpos - 1);

                    startpos = input.IndexOf(':', endpos + 1);//冒号位置
                    endpos = input.IndexOf(',', endpos + 1);
                    string p_splitClose = input.Substring(startpos + 1, endpos - startpos - 1);

                    startpos = input.IndexOf(':', endpos + 1);//冒号位置
                    endpos = input.IndexOf(',', endpos + 1);
                    string p_splitLenX = input.Substring(startpos + 1, endpos - startpos - 1);

                    startpos = input.IndexOf(':', endpos + 1);//冒号位置
                    endpos = input.IndexOf(',', endpos + 1);
                    string p_splitLenY = input.Substring(startpos + 1, endpos - startpos - 1);

                    startpos = input.IndexOf(':', endpos + 1);//冒号位置
                    endpos = input.IndexOf(',', endpos + 1);
                    // The % in the label 最小长度% does no harm, since only ASCII colons and commas
                    // are searched for.
                    string p_splitRate = input.Substring(startpos + 1, endpos - startpos - 1);

                    startpos = input.IndexOf(':', endpos + 1);//冒号位置
                    endpos = input.IndexOf(',', endpos + 1);
                    string p_splitCount = input.Substring(startpos + 1, endpos - startpos - 1);

                    startpos = input.IndexOf(':', endpos + 1);//冒号位置
                    endpos = input.IndexOf(',', endpos + 1);
                    // splitNum is the second-to-last pair and still needs a comma after it.
                    string p_splitNum = input.Substring(startpos + 1, endpos - startpos - 1);

                    startpos = input.IndexOf(':', endpos + 1);//冒号位置
                    endpos = input.IndexOf(',', endpos + 1);
                    // Only the final pair may end at the end of the string. "…,闭合:False" then
                    // yields "False", and anything after a further comma is dropped.
                    if (endpos == -1) endpos = input.Length;
                    string p_needClose = input.Substring(startpos + 1, endpos - startpos - 1);

                    // Parsing starts only after all twenty-two pieces have been cut out. Any
                    // failure throws before the object is returned, so a half-filled instance
                    // never reaches the caller. Every property set below overwrites the
                    // initializer default.
                    DarkSplitInfo SetValue = new DarkSplitInfo();
                    // bool.Parse accepts True or False in any letter case and ignores surrounding
                    // whitespace; other text throws FormatException.
                    SetValue.enabled = bool.Parse(p_enabled);
                    // int.Parse uses the current culture, as does the int ToString in ConvertTo;
                    // values outside the int range throw OverflowException.
                    SetValue.imgchannel = int.Parse(p_imgchannel);
                    SetValue.imgSpace = (ImageSpace)Enum.Parse(typeof(ImageSpace), p_imgSpace);
                    // The defect id goes into the integer defectID, matching the 缺陷类型 pair that
                    // ConvertTo wrote from it.
                    SetValue.defectID = int.Parse(p_defectID);
                    // The name is stored as cut, with no trimming, so spaces typed after the colon
                    // stay part of defectClass.
                    SetValue.defectClass = p_defectClass;
                    SetValue.modelChannel = int.Parse(p_modelChannel);                    
                    // The contrast enum is parsed by member name, as ConvertTo writes it.
                    SetValue.contrast = (DefectContrast)Enum.Parse(typeof(DefectContrast), p_contrast);
                    // Parsed like enabled; an empty or misspelt value throws.
                    SetValue.isconnect = bool.Parse(p_isconnect);
                    SetValue.thretype = int.Parse(p_thretype);
                    SetValue.thredown = int.Parse(p_thredown);
                    SetValue.threup = int.Parse(p_threup);
                    SetValue.threfun = int.Parse(p_threfun);
                    SetValue.threfunid = int.Parse(p_threfunid);
                    // double.Parse uses the invariant culture and ignores the culture argument,
                    // matching ConvertTo, which also formats with the invariant culture.
                    SetValue.area = double.Parse(p_area, System.Globalization.CultureInfo.InvariantCulture);
                    // A doubled decimal point, or text such as "1,5" that already split at its
                    // comma, fails here with FormatException or lands in the wrong property.
                    SetValue.splitOpen = double.Parse(p_splitOpen, System.Globalization.CultureInfo.InvariantCulture);
                    SetValue.splitClose = double.Parse(p_splitClose, System.Globalization.CultureInfo.InvariantCulture);
                    SetValue.splitLenX = double.Parse(p_splitLenX, System.Globalization.CultureInfo.InvariantCulture);
                    SetValue.splitLenY = double.Parse(p_splitLenY, System.Globalization.CultureInfo.InvariantCulture);
                    SetValue.splitRate = double.Parse(p_splitRate, System.Globalization.CultureInfo.InvariantCulture);
                    // splitCount and splitNum go back into integer properties, so "1.0" is
                    // rejected even though the doubles above accept it.
                    SetValue.splitCount = int.Parse(p_splitCount);
                    SetValue.splitNum = int.Parse(p_splitNum);
                    // needClose comes from the final pair, the one allowed to run to the end of
                    // the string.
                    SetValue.needClose = bool.Parse(p_needClose);
                    // A fresh instance is returned; the object the grid was showing is not changed
                    // here.
                    return SetValue;
                }
            }
            // Reached for non-string input and for strings that fail the first colon-and-comma
            // test.
            return base.ConvertFrom(context, culture, value);
        }
    }
}
