/*
 * Holds template-matching parameters and lets each instance decide at run time which of its
 * properties a property grid shows. MatchInfo implements ICustomTypeDescriptor: property queries
 * go through GetMatchInfoProperties, which wraps each descriptor with the visibility stored for
 * that name in _browsableOverrides. GetPropertyOwner returns the instance, and every other member
 * forwards to the type-level TypeDescriptor. CreateBrowsableSetting and BrowsableSettingXml
 * describe the declared browsable state of each property as a MatchInfoBrowsableSetting or its
 * XML. ApplyBrowsableSetting feeds such a setting into the per-instance map and refreshes
 * TypeDescriptor so the next query sees the change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Brivono.Algorithm.CSP
{
    /// <summary>
    /// 模板匹配参数
    /// </summary>
    [TypeConverter(typeof(MatchInfoConverter))]
    public class MatchInfo : ICustomTypeDescriptor
    {
        /// <summary>
        /// 模板匹配起始角度
        /// </summary>
        [Category("参数信息")]
        [Description("匹配查找范围")]
        [DisplayName("起始角度")]
        [Browsable(true)]
        public double angleStart { get; set; } = -10;
        /// <summary>
        /// 模板匹配角度范围
        /// </summary>
        [Category("参数信息")]
        [Description("匹配查找范围")]
        [DisplayName("角度范围")]
        public double angleEnd { get; set; } = 20;
        /// <summary>
        /// 最小分数
        /// </summary>
        [Category("参数信息")]
        [Description("匹配最小相似度")]
        [DisplayName("最小分数")]
        [Browsable(true)]
        public double minScore { get; set; } = 75;
        /// <summary>
        /// 目标之间的最小重叠度
        /// </summary>
        [Category("参数信息")]
        [Description("0~1，0-返回实例不重叠，1-返回所有实例")]
        [DisplayName("重叠度")]
        [Browsable(true)]
        public double overLap { get; set; } = 0.5;
        /// <summary>
        /// 匹配金字塔层数
        /// </summary>
        [Category("参数信息")]
        [Description("0~10，0-自动使用模板创建时数值，可设置为比自动值稍低")]
        [DisplayName("金字塔层数")]
        [Browsable(true)]
        public double numLevels { get; set; } = 0;
        /// <summary>
        /// 匹配的贪婪度
        /// </summary>
        [Category("参数信息")]
        [Description("0~1,越小越容易匹配到，越耗时")]
        [DisplayName("贪婪度")]
        [Browsable(true)]
        public double greediness { get; set; } = 0.9;
        /// <summary>
        /// 图像的对比度
        /// </summary>
        [Category("参数信息")]
        [Description("1~20,越小越容易匹配到，越耗时")]
        [DisplayName("对比度")]
        [Browsable(true)]
        public double contrast { get; set; } = 5;

        /// <summary>
        /// 启用灰度阈值
        /// </summary>
        [Category("参数信息")]
        [Description("是否使用灰度阈值定位")]
        [DisplayName("使用灰度定位")]
        [Browsable(true)]
        public bool useThreshold { get; set; } = false;
        
        /// <summary>
        /// 使用的灰度下限
        /// </summary>
        [Category("参数信息")]
        [Description("定位时使用的灰度下限")]
        [DisplayName("灰度定位下限")]
        [Browsable(true)]
        public int threDown { get; set; } = 0;
        /// <summary>
        /// 使用的灰度上限
        /// </summary>
        [Category("参数信息")]
        [Description("定位时使用的灰度上限")]
        [DisplayName("灰度定位上限")]
        [Browsable(true)]
        public double threUp { get; set; } = 255;
        /// <summary>
        /// 灰度滤除下限
        /// </summary>
        [Category("参数信息")]
        [Description("定位时会滤除的灰度下限")]
        [DisplayName("灰度下限")]
        [Browsable(true)]
        public int grayDown { get; set; } = 0;
        /// <summary>
        /// 灰度滤除上限
        /// </summary>
        [Category("参数信息")]
        [Description("定位时会滤除的灰度上限")]
        [DisplayName("灰度上限")]
        [Browsable(true)]
        public double grayUp { get; set; } = 255;
        /// <summary>
        /// 启用闭运算滤除异常结果
        /// </summary>
        [Category("参数信息")]
        [Description("对粗定位结果进行闭运算，过滤离群结果")]
        [DisplayName("闭运算过滤")]
        [Browsable(true)]
        public bool isClosing { get; set; } = false;
        /// <summary>
        /// 闭运算过滤倍率
        /// </summary>
        [Category("参数信息")]
        [Description("闭运算过滤时采用几倍小料尺寸")]
        [DisplayName("闭运算倍率")]
        [Browsable(true)]
        public double close_rate { get; set; } = 1;
        /// <summary>
        /// 匹配的空间
        /// </summary>
        [Category("参数信息")]
        [Description("匹配定位的图片空间")]
        [DisplayName("匹配空间")]
        [Browsable(true)]
        public ImageSpace imgspace { get; set; } = ImageSpace.原始;
        /// <summary>
        /// 通道开启状态
        /// </summary>
        [Category("参数信息")]
        [Description("是否启用此通道匹配,若不启用则使用粗定位信息")]
        [DisplayName("是否启用")]
        [Browsable(true)]
        public bool enabled { get; set; } = true;
        /// <summary>
        /// 是否对匹配结果进行圆拟合，开启后会增加计算时间
        /// </summary>
        [Category("参数信息")]
        [Description("是否对匹配结果进行圆拟合，开启后会增加计算时间。LD偏移使用")]
        [DisplayName("圆拟合")]
        [Browsable(true)]
        public bool fit_circle { get; set; } = false;
        /// <summary>
        /// 是否在切割后的小图上进行匹配
        /// </summary>
        [Category("参数信息")]
        [Description("是否在切割后的小图上匹配。LD偏移使用")]
        [DisplayName("切割后匹配")]
        [Browsable(true)]
        public bool crop_match { get; set; } = false;

        /// <summary>
        /// Because TypeDescriptor.GetProperties is given a Type, this reflects the declared
        /// attributes, not any instance's overrides. Each property yields one item holding its
        /// name, its display name (the name when none is declared) and its browsable flag. For
        /// example, angleEnd declares no Browsable attribute and comes out as true.
        /// </summary>
        public static MatchInfoBrowsableSetting CreateBrowsableSetting()
        {
            MatchInfoBrowsableSetting setting = new MatchInfoBrowsableSetting();
            PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(typeof(MatchInfo));
            foreach (PropertyDescriptor pd in pdc)
            {
                if (pd.Name == nameof(BrowsableSettingXml)) continue;
                BrowsableAttribute ba = pd.Attributes[typeof(BrowsableAttribute)] as BrowsableAttribute;
                DisplayNameAttribute dna = pd.Attributes[typeof(DisplayNameAttribute)] as DisplayNameAttribute;
                setting.Properties.Add(new MatchInfoBrowsableItem
                {
                    Name = pd.Name,
                    DisplayName = dna?.DisplayName ?? pd.Name,
                    Browsable = ba?.Browsable ?? true
                });
            }
            return setting;
        }

        /// <summary>
        /// A null setting or list leaves the instance unchanged. Each item overwrites any earlier
        /// override for the same name, and names absent from this setting keep their previous
        /// override, because the map is never cleared.
        /// </summary>
        public void ApplyBrowsableSetting(MatchInfoBrowsableSetting setting)
        {
            if (setting == null || setting.Properties == null) return;
            foreach (var item in setting.Properties)
            {
                // Null items and items with blank names are skipped, so they add no entry to the
                // map.
                if (string.IsNullOrWhiteSpace(item?.Name)) continue;
                SetPropertyAttribute(
                    obj: this,
                    propertyName: item.Name,
                    attrType: typeof(BrowsableAttribute),
                    attrField: "browsable",
                    value: item.Browsable
                );
            }
            // Refresh discards the cached descriptors for this instance, so the next property
            // query goes back through GetMatchInfoProperties and picks up the new overrides.
            TypeDescriptor.Refresh(this);
        }

        /// <summary>
        /// Static and rebuilt on every read from the declared attributes, with a new XmlSerializer
        /// each time. The result has a MatchInfoBrowsableSetting root and one Property element per
        /// item inside Properties.
        /// </summary>
        [Browsable(false)]
        public static string BrowsableSettingXml
        {
            get
            {
                MatchInfoBrowsableSetting setting = CreateBrowsableSetting();
                XmlSerializer serializer = new XmlSerializer(typeof(MatchInfoBrowsableSetting));
                using (StringWriter sw = new StringWriter())
                {
                    serializer.Serialize(sw, setting);
                    return sw.ToString();
                }
            }
        }

        /// <summary>
        /// Per-instance map from property name to visibility, keyed case-sensitively. A property
        /// with no entry gets a null override in GetMatchInfoProperties.
        /// </summary>
        [Browsable(false)]
        private Dictionary<string, bool> _browsableOverrides = new Dictionary<string, bool>();

        /// <summary>
        /// Only BrowsableAttribute requests are recorded. Convert.ToBoolean passes a bool through
        /// and parses strings such as "true". A name that matches no property is stored but never
        /// looked up.
        /// </summary>
        private void SetPropertyAttribute(object obj, string propertyName, Type attrType, string attrField, object value)
        {
            if (attrType != typeof(BrowsableAttribute)) return;

            MatchInfo mi = obj as MatchInfo;
            if (mi != null && !string.IsNullOrWhiteSpace(propertyName))
            {
                mi._browsableOverrides[propertyName] = Convert.ToBoolean(value);
            }
        }

        /// <summary>
        /// The properties are fetched by GetType() rather than by this instance, so TypeDescriptor
        /// does not call back into this ICustomTypeDescriptor. Any attribute filter is applied to
        /// the declared attributes before the overrides are attached.
        /// </summary>
        private PropertyDescriptorCollection GetMatchInfoProperties(Attribute[] attributes)
        {
            PropertyDescriptorCollection original = attributes == null
                ? TypeDescriptor.GetProperties(GetType())
                : TypeDescriptor.GetProperties(GetType(), attributes);

            var list = new List<PropertyDescriptor>();
            foreach (PropertyDescriptor pd in original)
            {
                bool? browsableOverride = null;
                if (_browsableOverrides.TryGetValue(pd.Name, out bool val))
                {
                    browsableOverride = val;
                }
                list.Add(new MatchInfoBrowsablePropertyDescriptor(pd, browsableOverride));
            }
            // The collection is created read-only, so callers cannot add or remove descriptors
            // from it.
            return new PropertyDescriptorCollection(list.ToArray(), true);
        }

        #region ICustomTypeDescriptor impl
        AttributeCollection ICustomTypeDescriptor.GetAttributes() => TypeDescriptor.GetAttributes(GetType());
        string ICustomTypeDescriptor.GetClassName() => TypeDescriptor.GetClassName(GetType());
        string ICustomTypeDescriptor.GetComponentName() => TypeDescriptor.GetComponentName(GetType());
        /// <summary>
        /// Resolves through the TypeConverter attribute on the class, so the grid still uses
        /// MatchInfoConverter.
        /// </summary>
        TypeConverter ICustomTypeDescriptor.GetConverter() => TypeDescriptor.GetConverter(GetType());
        EventDescriptor ICustomTypeDescriptor.GetDefaultEvent() => TypeDescriptor.GetDefaultEvent(GetType());
        PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty() => TypeDescriptor.GetDefaultProperty(GetType());
        object ICustomTypeDescriptor.GetEditor(Type editorBaseType) => TypeDescriptor.GetEditor(GetType(), editorBaseType);
        EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes) => TypeDescriptor.GetEvents(GetType(), attributes);
        EventDescriptorCollection ICustomTypeDescriptor.GetEvents() => TypeDescriptor.GetEvents(GetType());
        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes) => GetMatchInfoProperties(attributes);
        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties() => GetMatchInfoProperties(null);
        /// <summary>
        /// Descriptors are always read and written against this same instance.
        /// </summary>
        object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd) => this;
        #endregion
    }

    /// <summary>
    /// The XML root element is named MatchInfoBrowsableSetting. Properties starts as an empty list,
    /// but a setter can still assign null, which ApplyBrowsableSetting tolerates.
    /// </summary>
    [Serializable]
    [XmlRoot("MatchInfoBrowsableSetting")]
    public class MatchInfoBrowsableSetting
    {
        /// <summary>
        /// Items are written as Property elements inside a Properties element.
        /// </summary>
        [XmlArray("Properties")]
        [XmlArrayItem("Property")]
        public List<MatchInfoBrowsableItem> Properties { get; set; } = new List<MatchInfoBrowsableItem>();
    }
}
