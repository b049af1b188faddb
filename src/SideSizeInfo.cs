/*
 * Holds the settings for a side-size measurement as a mutable property bag with no logic. It
 * defines four edge searches, each with its own colour space, polarity, edge choice and gray
 * difference (imgSpaceN, EdgePolaN, SeleTypeN and EdgeThreN for N = 1 to 4). It adds a ROI width,
 * a minimum point count for fitting, a k/b conversion and an allowed size range. The descriptions
 * give y = k * x + b for conversion and mark values outside ValueDown to ValueUp as NG. With the
 * defaults k = 1, b = 0, 1 and 1000, a value of 0.5 falls below the lower bound while 500 lies
 * inside.
 */
using System.ComponentModel;
using System.Drawing.Design;

namespace Brivono.Algorithm.CSP
{
    /// <summary>
    /// TypeConverterAttribute ties the class to SideSizeInfoConverter for TypeDescriptor-based
    /// editors. EdgeDir defaults to 水平, and its description scans horizontal sides top to bottom
    /// and vertical ones left to right. The four edge groups share defaults of 灰度 space, the first
    /// edge (第一个) and a gray difference of 30. They differ only in polarity: group 2 starts at 黑到白,
    /// the others at 白到黑. MinPointCount 2 is the fewest fit points; with one measurement every 5
    /// pixels per its description, two points need an edge span of about 5 pixels.
    /// </summary>
    [TypeConverter(typeof(SideSizeInfoConverter))]
    public class SideSizeInfo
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

        /// <summary>
        /// Chooses the SolidWeldingDefectType category under which the measured value is reported,
        /// per its description; it defaults to SolidWeldingDefectType.None.
        /// </summary>
        [Category("1基本信息"), Description("固焊项目检测数值输出类别"), DisplayName("检测数值输出类别"), Browsable(true)]
        public SolidWeldingDefectType SolidType { get; set; } = SolidWeldingDefectType.None;

        /// <summary>
        /// Per its description the channel counts from 1 (1~3), so the default 1 is the first shot.
        /// The setter does not reject 0 or values above 3.
        /// </summary>
        [Category("参数信息"), Description("检测通道1~3,指相机第n次拍到的照片"), DisplayName("检测通道")]
        public int imgchannel { get; set; } = 1;

        /// <summary>
        /// imgSpace defaults to 原始 while imgSpace1 to imgSpace4 default to 灰度, so the base image
        /// and the four edge searches start in different ImageSpace members; each can be set on its
        /// own.
        /// </summary>
        [Category("1基本信息"), Description("如果是彩色图片，则区分颜色空间"), DisplayName("图片空间")]
        public ImageSpace imgSpace { get; set; } = ImageSpace.原始;

        /// <summary>
        /// Kept apart from imgchannel, so the positioning shot and the measured shot may differ;
        /// both default to 1, the same shot.
        /// </summary>
        [Category("参数信息"), Description("定位通道1~3,指相机第n次拍到的照片"), DisplayName("定位通道")]
        public int modelChannel { get; set; } = 1;

        /// <summary>
        /// 分割方向
        /// </summary>
        [Category("1基本信息"), Description("水平边扫描方向\"上->下\",垂直边\"左->右\""), DisplayName("平行边方向"), Browsable(true)]
        public EdgeDir EdgeDir { get; set; } = EdgeDir.水平;

        /// <summary>
        /// 图像空间
        /// </summary>
        [Category("1基本信息"), Description("如果是彩色图片，则区分颜色空间"), DisplayName("图片空间1")]
        public ImageSpace imgSpace1 { get; set; } = ImageSpace.灰度;

        /// <summary>
        /// 极性方向
        /// </summary>
        [Category("1基本信息"), Description("测量平行边方向"), DisplayName("平边极性方向1"), Browsable(true)]
        public EdgePolarity EdgePola1 { get; set; } = EdgePolarity.白到黑;

        /// <summary>
        /// 边界类型
        /// </summary>
        [Category("1基本信息"), Description("查找边界位置"), DisplayName("位置1"), Browsable(true)]
        public SelectType SeleType1 { get; set; } = SelectType.第一个;

        /// <summary>
        /// 灰度差
        /// </summary>
        [Category("1基本信息"), Description("查找边界灰度差"), DisplayName("灰度差1"), Browsable(true)]
        public double EdgeThre1 { get; set; } = 30;
        /// <summary>
        /// 图像空间
        /// </summary>
        [Category("1基本信息"), Description("如果是彩色图片，则区分颜色空间"), DisplayName("图片空间2")]
        public ImageSpace imgSpace2 { get; set; } = ImageSpace.灰度;

        /// <summary>
        /// 极性方向
        /// </summary>
        [Category("1基本信息"), Description("测量平行边方向"), DisplayName("平边极性方向2"), Browsable(true)]
        public EdgePolarity EdgePola2 { get; set; } = EdgePolarity.黑到白;

        /// <summary>
        /// 边界类型
        /// </summary>
        [Category("1基本信息"), Description("查找边界位置"), DisplayName("位置2"), Browsable(true)]
        public SelectType SeleType2 { get; set; } = SelectType.第一个;

        /// <summary>
        /// 灰度差
        /// </summary>
        [Category("1基本信息"), Description("查找边界灰度差"), DisplayName("灰度差2"), Browsable(true)]
        public double EdgeThre2 { get; set; } = 30;
        /// <summary>
        /// 图像空间
        /// </summary>
        [Category("1基本信息"), Description("如果是彩色图片，则区分颜色空间"), DisplayName("图片空间3")]
        public ImageSpace imgSpace3 { get; set; } = ImageSpace.灰度;

        /// <summary>
        /// 极性方向
        /// </summary>
        [Category("1基本信息"), Description("测量平行边方向"), DisplayName("平边极性方向3"), Browsable(true)]
        public EdgePolarity EdgePola3 { get; set; } = EdgePolarity.白到黑;

        /// <summary>
        /// 边界类型
        /// </summary>
        [Category("1基本信息"), Description("查找边界位置"), DisplayName("位置3"), Browsable(true)]
        public SelectType SeleType3 { get; set; } = SelectType.第一个;

        /// <summary>
        /// 灰度差
        /// </summary>
        [Category("1基本信息"), Description("查找边界灰度差"), DisplayName("灰度差3"), Browsable(true)]
        public double EdgeThre3 { get; set; } = 30;
        /// <summary>
        /// 图像空间
        /// </summary>
        [Category("1基本信息"), Description("如果是彩色图片，则区分颜色空间"), DisplayName("图片空间4")]
        public ImageSpace imgSpace4 { get; set; } = ImageSpace.灰度;

        /// <summary>
        /// 极性方向
        /// </summary>
        [Category("1基本信息"), Description("测量平行边方向"), DisplayName("平边极性方向4"), Browsable(true)]
        public EdgePolarity EdgePola4 { get; set; } = EdgePolarity.白到黑;

        /// <summary>
        /// 边界类型
        /// </summary>
        [Category("1基本信息"), Description("查找边界位置"), DisplayName("位置4"), Browsable(true)]
        public SelectType SeleType4 { get; set; } = SelectType.第一个;

        /// <summary>
        /// 灰度差
        /// </summary>
        [Category("1基本信息"), Description("查找边界灰度差"), DisplayName("灰度差4"), Browsable(true)]
        public double EdgeThre4 { get; set; } = 30;

        /// <summary>
        /// 最小边缘幅度
        /// </summary>
        [Category("1基本信息"), Description("查找边界最小边缘幅度"), DisplayName("ROI宽度"), Browsable(true)]
        public double RoiWidth { get; set; } = 10;

        /// <summary>
        /// 拟合最小点数
        /// </summary>
        [Category("1基本信息"), Description("拟合时最低要求的点数（测量时5个像素点测量一次）"), DisplayName("最少点数"), Browsable(true)]
        public int MinPointCount { get; set; } = 2;

        /// <summary>
        /// 公式 y = k * x + b 中的k
        /// </summary>
        [Category("1基本信息"), Description("公式 y = k * x + b中的k"), DisplayName("转换比例"), Browsable(true)]
        public double KValue { get; set; } = 1.0;

        /// <summary>
        /// 公式 y = k * x + b 中的b
        /// </summary>
        [Category("1基本信息"), Description("公式 y = k * x + b中的b"), DisplayName("转换补偿"), Browsable(true)]
        public double BValue { get; set; } = 0.0;
        /// <summary>
        /// 尺寸的最小值，小于此值为NG
        /// </summary>
        [Category("1基本信息"), Description("允许尺寸的最小值，小于此值为NG"), DisplayName("尺寸下限"), Browsable(true)]
        public double ValueDown { get; set; } = 1.0;

        /// <summary>
        /// 尺寸的最大值，大于此值为NG
        /// </summary>
        [Category("1基本信息"), Description("允许尺寸的最大值，大于此值为NG"), DisplayName("尺寸上限"), Browsable(true)]
        public double ValueUp { get; set; } = 1000;

        #endregion 基本信息
    }
}
