/*
 * Holds the settings for a chip-to-edge check. It has gray-level windows for the edge and the
 * chip, a minimum chip area, and channel and colour-space choices. It also has minimum and maximum
 * distances to each of the four sides, and minimum and maximum chip width and height. The class is
 * a mutable property bag with no logic, so nothing here checks ranges or that a minimum stays
 * below its maximum. SizeKValue and SizeBValue are the k and b of y = k * x + b: with the defaults
 * 8 and 0, x = 10 gives y = 80.
 */
using System.ComponentModel;
using System.Drawing.Design;

namespace Brivono.Algorithm.CSP
{
    /// <summary>
    /// TypeConverterAttribute ties the class to ChipToEdgeInfoConverter, which TypeDescriptor-based
    /// tools such as a PropertyGrid consult when they convert or display an instance.
    /// </summary>
    [TypeConverter(typeof(ChipToEdgeInfoConverter))]
    public class ChipToEdgeInfo
    {
        #region 基本信息

        /// <summary>
        /// 是否启用
        /// </summary>
        [Category("参数信息"), Description("是否启用，"), DisplayName("启用"), Browsable(true)]
        public bool enabled { get; set; } = false;

        /// <summary>
        /// 缺陷类型
        /// </summary>
        [Category("基本信息"), Description("1基本信息:代表按此算法检出时的缺陷类型"), DisplayName("缺陷类型ID"), ReadOnly(false), Browsable(true)]
        public int defectID { get; set; }

        /// <summary>
        /// 缺陷类型
        /// </summary>
        [Category("1基本信息"), Description("代表按此算法检出时的缺陷类型"), DisplayName("缺陷名称"), Browsable(true), ReadOnly(true)]
        public string defectClass { get; set; }

        #endregion 基本信息

        #region 参数信息

        /// <summary>
        /// 边界灰度下限
        /// </summary>
        [Category("参数信息"), Description("边界灰度下限"), DisplayName("边界灰度下限")]
        public double edgeThreDown { get; set; } = 0;

        /// <summary>
        /// 边界灰度上限
        /// </summary>
        [Category("参数信息"), Description("边界灰度上限"), DisplayName("边界灰度上限")]
        public double edgeThreUp { get; set; } = 0;

        /// <summary>
        /// 晶粒灰度下限
        /// </summary>
        [Category("参数信息"), Description("晶粒灰度下限"), DisplayName("晶粒灰度下限")]
        public double chipThreDown { get; set; } = 0;

        /// <summary>
        /// 晶粒灰度上限
        /// </summary>
        [Category("参数信息"), Description("晶粒灰度上限"), DisplayName("晶粒灰度上限")]
        public double chipThreUp { get; set; } = 0;

        /// <summary>
        /// 晶粒最小面积
        /// </summary>
        [Category("参数信息"), Description("晶粒最小面积"), DisplayName("晶粒最小面积")]
        public double areaMin { get; set; } = 0;

        /// <summary>
        /// Per its description the channel counts from 1 (1~3), so the default 1 is the first shot.
        /// The setter does not reject 0 or values above 3.
        /// </summary>
        [Category("参数信息"), Description("检测通道1~3,指相机第n次拍到的照片"), DisplayName("检测通道")]
        public int imgchannel { get; set; } = 1;

        /// <summary>
        /// The Category string, not the #region, decides the editor group, so this property shows
        /// under 1基本信息 rather than with its 参数信息 neighbours.
        /// </summary>
        [Category("1基本信息"), Description("如果是彩色图片，则区分颜色空间"), DisplayName("图片空间")]
        public ImageSpace imgSpace { get; set; } = ImageSpace.原始;

        /// <summary>
        /// Kept apart from imgchannel, so the locating shot and the inspected shot can differ; both
        /// default to 1, the same shot.
        /// </summary>
        [Category("参数信息"), Description("定位通道1~3,指相机第n次拍到的照片"), DisplayName("定位通道")]
        public int modelChannel { get; set; } = 1;

        /// <summary>
        /// Each side has a min/max pair defaulting to 0 and 1000; no check ties the two, so a
        /// swapped pair is stored as given.
        /// </summary>
        [Category("参数信息"), Description("左边最小距离"), DisplayName("左边最小距离")]
        public double leftMin { get; set; } = 0;

        /// <summary>
        /// 公式 y = k * x + b 中的k
        /// </summary>
        [Category("1基本信息"), Description("1基本信息:公式 y = k * x + b中的k"), DisplayName("转换比例"), Browsable(true)]
        public double SizeKValue { get; set; } = 8.0;

        /// <summary>
        /// 公式 y = k * x + b 中的b
        /// </summary>
        [Category("1基本信息"), Description("1基本信息:公式 y = k * x + b中的b"), DisplayName("转换补偿"), Browsable(true)]
        public double SizeBValue { get; set; } = 0.0;
        /// <summary>
        /// Upper bound paired with leftMin above; declaration order splits the pair without
        /// affecting the stored values.
        /// </summary>
        [Category("参数信息"), Description("左边最大距离"), DisplayName("左边最大距离")]
        public double leftMax { get; set; } = 1000;

        [Category("参数信息"), Description("上边最小距离"), DisplayName("上边最小距离")]
        public double topMin { get; set; } = 0;

        [Category("参数信息"), Description("上边最大距离"), DisplayName("上边最大距离")]
        public double topMax { get; set; } = 1000;

        [Category("参数信息"), Description("右边最小距离"), DisplayName("右边最小距离")]
        public double rightMin { get; set; } = 0;

        [Category("参数信息"), Description("右边最大距离"), DisplayName("右边最大距离")]
        public double rightMax { get; set; } = 1000;

        /// <summary>
        /// The bottom pair completes the four sides; each of the eight side bounds is an
        /// independent double with no link to the others.
        /// </summary>
        [Category("参数信息"), Description("下边最小距离"), DisplayName("下边最小距离")]
        public double bottomMin { get; set; } = 0;

        [Category("参数信息"), Description("下边最大距离"), DisplayName("下边最大距离")]
        public double bottomMax { get; set; } = 1000;

        /// <summary>
        /// Width and height bounds use the same 0 to 1000 defaults as the side distances.
        /// </summary>
        [Category("参数信息"), Description("芯片宽度最小值"), DisplayName("芯片宽度最小值")]
        public double widthMin { get; set; } = 0;

        [Category("参数信息"), Description("芯片宽度最大值"), DisplayName("芯片宽度最大值")]
        public double widthMax { get; set; } = 1000;

        [Category("参数信息"), Description("芯片宽度最小值"), DisplayName("芯片宽度最小值")]
        public double heightMin { get; set; } = 0;

        [Category("参数信息"), Description("芯片宽度最大值"), DisplayName("芯片宽度最大值")]
        public double heightMax { get; set; } = 1000;


        #endregion 参数信息
    }
}
