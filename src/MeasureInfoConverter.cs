using System;
using System.ComponentModel;

namespace Brivono.Algorithm.CSP
{
    /// <summary>
    /// 测量信息的类型转换器
    /// </summary>
    public class MeasureInfoConverter : ExpandableObjectConverter
    {
        /// <summary>
        /// 转换类型
        /// </summary>
        /// <param name="context"></param>
        /// <param name="destinationType"></param>
        /// <returns></returns>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            // Reports that a MeasureInfo can be converted to the string ConvertTo below writes.
            if (destinationType == typeof(string))
            {
                return true;
            }

            return base.CanConvertTo(context, destinationType);
        }
        /// <summary>
        /// 转换为字符串格式
        /// </summary>
        /// <param name="context"></param>
        /// <param name="culture"></param>
        /// <param name="value"></param>
        /// <param name="destinationType"></param>
        /// <returns></returns>
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            // Builds the one-line summary shown in the grid row. The fields are joined with the
            // ASCII comma, and each label ends with an ASCII colon, which is the layout
            // ConvertFrom scans for. Numbers are written in the invariant culture, so a comma
            // decimal separator never adds an extra comma.
            if (destinationType == typeof(string) && value is MeasureInfo)
            {
                MeasureInfo info = (MeasureInfo)value;
                // Example with the defaults: "测量位置:其他,启用:False,测量类型:圆直径,转换比例:1,转换补偿:0,真值下限:5". The
                // last field has no trailing comma.
                return "测量位置:" + info.MeaPosition + ",启用:" + info.Enabled.ToString() +
                    ",测量类型:" + info.MeaType.ToString()+ ",转换比例:" + info.SizeKValue.ToString(System.Globalization.CultureInfo.InvariantCulture)+ ",转换补偿:" + info.SizeBValue.ToString(System.Globalization.CultureInfo.InvariantCulture) +
                    ",真值下限:" + info.RealSizeDown.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
        /// <summary>
        /// 是否可从该类型转换
        /// </summary>
        /// <param name="context"></param>
        /// <param name="sourceType"></param>
        /// <returns></returns>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // Accepting strings lets the grid row be typed into directly. Any text then goes
            // through ConvertFrom below.
            if (sourceType == typeof(string))
                return true;
            else
                return base.CanConvertFrom(context, sourceType);
        }
        /// <summary>
        /// 从字符串格式转换
        /// </summary>
        /// <param name="context"></param>
        /// <param name="culture"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            if (value is string)
            {
                string v = (string)value;
                // The first ':' and the first ',' bracket the first value. If either is missing,
                // the text falls through to the base converter.
                int start = v.IndexOf(':');
                int end = v.IndexOf(",");
                if (start != -1 && end != -1)
                {
                    // Each step moves both markers past the previous comma. The markers only stay
                    // aligned if no value contains ':' or ','.
                    string position = v.Substring(start + 1, end - start - 1);
                    // If a later ':' or ',' is missing, IndexOf returns -1 and Substring throws.
                    // Only the sixth value, the last one, has no closing comma and ends with the
                    // text.
                    start = v.IndexOf(':', end + 1);
                    end = v.IndexOf(',', end + 1);
                    string enabled = v.Substring(start + 1, end - start - 1);
                    start = v.IndexOf(':', end + 1);
                    end = v.IndexOf(',', end + 1);
                    string meaType = v.Substring(start + 1, end - start - 1);
                    start = v.IndexOf(':', end + 1);
                    end = v.IndexOf(',', end + 1);
                    string kValue = v.Substring(start + 1, end - start - 1);
                    start = v.IndexOf(':', end + 1);
                    end = v.IndexOf(',', end + 1);
                    string bValue = v.Substring(start + 1, end - start - 1);
                    start = v.IndexOf(':', end + 1);
                    end = v.IndexOf(',', end + 1);
                    if (end == -1) end = v.Length;
                    string realSizeDown = v.Substring(start + 1, end - start - 1);
                    // The values are, in order: position, enabled, measure type, scale, offset and
                    // lower bound. The fields the text does not carry keep the edited object's
                    // values: a copy of it when the property grid gives it, else the defaults.
                    MeasureInfo info = context?.PropertyDescriptor?.GetValue(context.Instance) is MeasureInfo old ? DeepCopyHelper.DeepCopyWithXmlSerializer(old) : new MeasureInfo();
                    info.MeaPosition = position;
                    info.Enabled = bool.Parse(enabled);
                    info.MeaType = (MeaShapeType)Enum.Parse(typeof(MeaShapeType), meaType);
                    info.SizeKValue = double.Parse(kValue, System.Globalization.CultureInfo.InvariantCulture);
                    info.SizeBValue = double.Parse(bValue, System.Globalization.CultureInfo.InvariantCulture);
                    info.RealSizeDown = double.Parse(realSizeDown, System.Globalization.CultureInfo.InvariantCulture);

                    return info;
                }
            }
            // Non-string input, and strings without both ':' and ',', are handled by the base
            // converter.
            return base.ConvertFrom(context, culture, value);
        }
    }
}
