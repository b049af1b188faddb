/*
 * Holds the settings for a static electrode-area check as a mutable property bag with no logic of
 * its own. It has a switch for absolute gray-level detection, a gray window (5 to 250 by default)
 * and an edge shrink. It also has pixel sizes for joining and splitting neighbouring defects, area
 * selection bounds, an output choice, and the defect ID and name reported on detection. The
 * Category string, not the #region, decides the editor group, so closevalue and areastd both
 * appear under 4缺陷处理 although they are declared in different regions.
 */
using System.ComponentModel;
using System.Drawing.Design;

namespace Brivono.Algorithm.CSP
{
    /// <summary>
    /// TypeConverterAttribute attaches ElectrodeAreaInfoConverter, which TypeDescriptor-based
    /// editors consult for this type. Channel ranges come only from the descriptions: modelChannel
    /// says 0~1 and imgchannel says 1~4. Both default to 1, and neither setter rejects other
    /// values. pixcelScale is a length per pixel, so its square is the area of one pixel: with 0.5,
    /// a pixel counts 0.25 and a 40-pixel region counts 10. The descriptions of area and areaUp
    /// give bounds in physical size, which is why this scale matters. Nothing checks that area
    /// stays below areaUp, whose default is 2.
    /// </summary>
    [TypeConverter(typeof(ElectrodeAreaInfoConverter))]
    public class ElectrodeAreaInfo
    {
        #region 基本信息

        /// <summary>
        /// 静态检测
        /// </summary>
        [Category("1基本信息"), Description("启用静态，是否使用绝对灰度方式检测"), DisplayName("启用静态"), Browsable(true)]
        public bool enabled { get; set; } = false;

        /// <summary>
        /// 缺陷连接
        /// </summary>
        [Category("4缺陷处理"), Description("按此像素大小对相邻缺陷连接"), DisplayName("缺陷连接"), Browsable(true)]
        public double closevalue { get; set; } = 0;

        /// <summary>
        /// 缺陷断开
        /// </summary>
        [Category("4缺陷处理"), Description("按此像素大小对相邻缺陷断开"), DisplayName("缺陷断开"), Browsable(true)]
        public double openvalue { get; set; } = 0;

        /// <summary>
        /// 缩进
        /// </summary>
        [Category("2静态方法"), Description("区域边缘缩进，防止误判"), DisplayName("缩进"), Browsable(true)]
        public int erovalue1 { get; set; } = 0;

        /// <summary>
        /// 缺陷类型
        /// </summary>
        [Category("1基本信息"), Description("代表按此算法检出时的缺陷类型"), DisplayName("缺陷类型"), Browsable(true)]
        public int defectID { get; set; }

        /// <summary>
        /// 缺陷类型
        /// </summary>
        [Category("1基本信息"), Description("代表按此算法检出时的缺陷类型"), DisplayName("缺陷名称"), Browsable(true), ReadOnly(true)]
        public string defectClass { get; set; }

        /// <summary>
        /// 模板序号
        /// </summary>
        [Category("1基本信息"), Description("区域转换的模板序号0~1"), DisplayName("模板序号"), Browsable(true)]
        public int modelChannel { get; set; } = 1;

        /// <summary>
        /// 使用通道
        /// </summary>
        [Category("1基本信息"), Description("检测通道1~4,指相机第n次拍到的照片"), DisplayName("检测通道")]
        public int imgchannel { get; set; } = 1;

        /// <summary>
        /// 图像空间
        /// </summary>
        [Category("1基本信息"), Description("如果是彩色图片，则区分颜色空间"), DisplayName("图片空间")]
        public ImageSpace imgSpace { get; set; } = ImageSpace.原始;

        #endregion 基本信息

        #region 静态方法

        /// <summary>
        /// 灰度下限
        /// </summary>
        [Category("2静态方法"), Description("灰度下限"), DisplayName("灰度下限"), Browsable(true)]
        public double thresholddown { get; set; } = 5;

        /// <summary>
        /// 灰度上限
        /// </summary>
        [Category("2静态方法"), Description("灰度上限"), DisplayName("灰度上限"), Browsable(true)]
        public double thresholdup { get; set; } = 250;

        /// <summary>
        /// 标准面积
        /// </summary>
        [Category("4缺陷处理"), Description("计算缺陷面积比例时作为标准值"), DisplayName("标准电极面积"), Browsable(true)]
        public double areastd { get; set; } = 0;

        /// <summary>
        /// 像素精度
        /// </summary>
        [Category("2静态方法"), Description("单像素代表多长的物理距离，平方以后就算一个像素代表多大的实际面积"), DisplayName("单像素精度"), Browsable(true)]
        public double pixcelScale { get; set; } = 1;

        /// <summary>
        /// 选取最大
        /// </summary>
        [Category("2静态方法"), Description("是否选取最大区域计算"), DisplayName("选取最大"), Browsable(true)]
        public bool selectMax { get; set; } = false;

        /// <summary>
        /// 面积大于此面积被选出
        /// </summary>
        [Category("2静态方法"), Description("面积大于此值被选出（物理尺寸）"), DisplayName("比例下限"), Browsable(true)]
        public double area { get; set; } = 0;

        /// <summary>
        /// 面积大于此面积被选出
        /// </summary>
        [Category("2静态方法"), Description("面积大于此值被选出（物理尺寸）"), DisplayName("比例上限"), Browsable(true)]
        public double areaUp { get; set; } = 2;

        /// <summary>
        /// 结果逆向
        /// </summary>
        [Category("2静态方法"), Description("结果是否逆向"), DisplayName("结果逆向"), Browsable(true)]
        public bool areaInvert { get; set; } = false;

        /// <summary>
        /// 输出csv
        /// </summary>
        [Category("2静态方法"), Description("是否输出到csv"), DisplayName("输出类型"), Browsable(true)]
        public AreaOutType type { get; set; } = AreaOutType.不输出;

        #endregion 静态方法
    }
}
