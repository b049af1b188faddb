using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Globalization;


namespace Brivono.Algorithm.CSP
{
    /// <summary>
    /// 缺陷检测缺陷具体信息转换器
    /// </summary>
    public class ThreDefectInfoConverter:ExpandableObjectConverter
    {
        /// <summary>
        /// Reports that conversion to the one-line string is supported; every other target type
        /// is left to the base converter.
        /// </summary>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(string))
                return true;
            return base.CanConvertTo(context, destinationType);
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
                return true;
            return base.CanConvertFrom(context, sourceType);
        }


        /// <summary>
        /// Builds a comma-separated list of "label:value" pairs. ConvertFrom reads these back by
        /// position, not by label, so any change to this order changes what gets parsed.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is ThreDefectInfo defect)
            {
                return FormattableString.Invariant($"序号:{defect.id},启用:{defect.enabled},区域序号:{defect.regionid},缺陷类型:{defect.defectID},缺陷名称:{defect.defectClass},模板序号:{defect.modelChannel},灰度下限:{defect.thresholddown},灰度下限:{defect.thresholddown},灰度上限:{defect.thresholdup},面积下限:{defect.area},面积上限:{defect.areaUp}");
            }
           return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
           
            if (value is string defectString)
            {
                try
                {
                    // The first value lies between the first ':' and the first ','.
                    int start=defectString.IndexOf(':');
                    int end = defectString.IndexOf(',');

                    if (start != -1 && end != -1)
                    {
                        string[] fields = new string[11];
                        fields[0] = defectString.Substring(start+1, end-start-1);

                        // Each later value is searched for after the previous comma; the last one
                        // has no trailing comma and ends with the text. Fewer fields leave IndexOf
                        // at -1 and Substring throws, which the catch below handles.
                        for (int i = 1; i < fields.Length; i++)
                        {
                            start = defectString.IndexOf(':',end+1);
                            end = defectString.IndexOf(',',end+1);
                            if (i == fields.Length - 1 && end == -1) end = defectString.Length;
                            fields[i] = defectString.Substring(start+1, end - start-1);
                        }

                        // The field indices are positions in the comma-split text. A defectClass
                        // that contains a comma or a colon shifts every index after it. The fields
                        // the text does not carry keep the edited object's values: a copy of it
                        // when the property grid gives it, else the property defaults.
                        ThreDefectInfo defect = context?.PropertyDescriptor?.GetValue(context.Instance) is ThreDefectInfo old ? DeepCopyHelper.DeepCopyWithXmlSerializer(old) : new ThreDefectInfo();
                        defect.id= int.Parse(fields[0]);
                        defect.enabled=bool.Parse(fields[1]);
                        defect.regionid=int.Parse(fields[2]);
                        defect.defectID=int.Parse(fields[3]);
                        defect.defectClass=fields[4];
                        defect.modelChannel=int.Parse(fields[5]);
                        defect.thresholddown=double.Parse(fields[6], CultureInfo.InvariantCulture);
                        defect.thresholdup=double.Parse(fields[8], CultureInfo.InvariantCulture);
                        defect.area= double.Parse(fields[9], CultureInfo.InvariantCulture);
                        defect.areaUp= double.Parse(fields[10], CultureInfo.InvariantCulture);

                        return defect;
                    }
                   
                }
                catch(Exception ex) 
                {
                   // Parse failures are only logged. Control then falls through to the base
                   // converter, which does not handle plain strings and throws.
                   AppLog.Error($"无法将“{defectString}”转换为DefectInfo类型。{ex.ToString()}");
                }
              
            }
            return base.ConvertFrom(context, culture, value);
        }
    }
}
