/*
 * Holds the parameters of one blob defect rule: region, image channel and space, a grey band, an
 * area band, a minimum count, edge shrink, and join or split sizes. ThreDefectInfoConverter shows
 * it in a property grid as an expandable object with a summary line of ten properties. Typing that
 * line back parses those ten properties and keeps the rest from a copy of the edited object, or
 * from these defaults.
 */
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;

namespace Brivono.Algorithm.CSP
{
    /// <summary>
    /// Through this converter, editing the summary text can change id and regionid even though the
    /// grid hides them.
    /// </summary>
    [TypeConverter(typeof(ThreDefectInfoConverter))]
    [DefaultProperty("id"), Description("缺陷参数"), DisplayName("Blob缺陷信息")]
    public class ThreDefectInfo
    {
        //------------------------------------1基本信息-------------------------------
        [Category("1基本信息"), DisplayName("序号")
            , Description("缺陷序号，只读且唯一")
             , ReadOnly(true)
            , Browsable(false)]
        public int id { get; set; }

        [Category("1基本信息"), DisplayName("区域编号")
            , Description("对应要检测区域编号,不可轻易修改")
            , Browsable(false)]
        public int regionid { get; set; }
        [Category("1基本信息"), DisplayName("启用静态")
            , Description("启用静态，是否使用绝对灰度方式检测")
            , Browsable(true)]
        public bool enabled { get; set; }

        /// <summary>
        /// Defaults to 1. Nothing here limits it to the range the description gives.
        /// </summary>
        [Category("1基本信息"), DisplayName("模板序号")
            , Description("区域转换的模板序号0~1")
            , Browsable(true)]
        public int modelChannel { get; set; } = 1;


        [Category("1基本信息"), DisplayName("缺陷类型")
            , Description("代表按此算法检出时的缺陷类型")
            , Browsable(true)]
        public int defectID { get; set; }

        /// <summary>
        /// ReadOnly only blocks the grid's own field, and the summary text still sets defectClass.
        /// A comma or colon in it shifts the parsing of every field after it.
        /// </summary>
        [Category("1基本信息"), DisplayName("缺陷名称")
            , Description("代表按此算法检出时的缺陷类型")
            , Browsable(true)
            , ReadOnly(true)]
        public string defectClass { get; set; }

        [Category("1基本信息"), DisplayName("检测通道"),
            Description("检测通道1~4,指相机第n次拍到的照片")]
        public int imgchannel { get; set; } = 1;


        [Category("1基本信息"), DisplayName("图片空间"),
            Description("如果是彩色图片，则区分颜色空间")]
        public ImageSpace imgSpace { get; set; } = ImageSpace.原始;


        //------------------------------------2静态方法-------------------------------
        [Category("2静态方法"), DisplayName("灰度下限"), Browsable(true)
            , Description("灰度下限")]
        public double thresholddown { get; set; } = 5;
        /// <summary>
        /// The grey band defaults to 5 to 250, and the two bounds are not checked against each
        /// other. The summary line lists thresholddown twice, and parsing reads only the first
        /// copy.
        /// </summary>
        [Category("2静态方法"), DisplayName("灰度上限"), Browsable(true)
            , Description("灰度上限")]
        public double thresholdup { get; set; } = 250;

        /// <summary>
        /// 缺陷面积下限
        /// </summary>
        [Category("2静态方法"), DisplayName("面积下限"), Browsable(true)
            , Description("面积大于此值被选出")]
        public double area { get; set; }

        [Category("2静态方法"), DisplayName("面积上限"), Browsable(true)
           , Description("面积大于此值被选出")]
        public double areaUp { get; set; } = 999999;

        /// <summary>
        /// 缺陷数量下限
        /// </summary>
        [Category("2静态方法"), DisplayName("最小数量"), Browsable(true)
            , Description("缺陷数量大于此值被选出")]
        public int num1 { get; set; }

        [Category("2静态方法"), DisplayName("缩进"), Browsable(true)
            , Description("区域边缘缩进，防止误判")]
        public int erovalue1 { get; set; }


        //------------------------------------4缺陷处理-------------------------------       

        [Category("4缺陷处理"), DisplayName("缺陷连接"), Browsable(true)
            , Description("按此像素大小对相邻缺陷连接")]
        public double closevalue { get; set; }


        [Category("4缺陷处理"), DisplayName("缺陷断开"), Browsable(true)
            , Description("按此像素大小对相邻缺陷断开")]
        public double openvalue { get; set; }


        //------------------------------------5瑕疵面积比例-------------------------------      

        [Category("4缺陷处理"), DisplayName("标准电极面积"), Browsable(true)
            , Description("计算缺陷面积比例时作为标准值")]
        public double areastd { get; set; } = 0;

        /// <summary>
        /// areastd and outputrate default to 0 and false. Like the processing fields above, they
        /// are not in the summary line.
        /// </summary>
        [Category("4缺陷处理"), DisplayName("输出结果比例"), Browsable(true)
            , Description("计算缺陷面积和标准值比例并输出")]
        public bool outputrate { get; set; } = false;
       
        
    }
}
