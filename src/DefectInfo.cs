using System.Collections.Generic;
using System.ComponentModel;

namespace Brivono.Algorithm.CSP;

/// <summary>
/// 瑕疵属性
/// </summary>
[TypeConverter(typeof(DefectInfoConverter))]
[DefaultProperty("id")]
[Description("缺陷参数")]
[DisplayName("Blob缺陷信息")]
public class DefectInfo
{
    /// <summary>
    /// 瑕疵ID
    /// </summary>
    [Category("1基本信息")]
    [Description("缺陷序号，只读且唯一")]
    [DisplayName("序号")]
    [ReadOnly(true)]
    [Browsable(true)]
    public int id { get; set; }

    /// <summary>
    /// 启用
    /// </summary>
    [Category("1基本信息")]
    [Description("启用静态，是否使用绝对灰度方式检测")]
    [DisplayName("启用静态")]
    [Browsable(true)]
    public bool enabled { get; set; }

    /// <summary>
    /// 区域ID
    /// </summary>
    [Category("1基本信息")]
    [Description("对应要检测区域编号,不可轻易修改")]
    [DisplayName("区域编号")]
    [Browsable(false)]
    public int regionid { get; set; }

    /// <summary>
    /// 缺陷类型ID
    /// </summary>
    [Category("1基本信息")]
    [Description("代表按此算法检出时的缺陷类型")]
    [DisplayName("缺陷类型ID")]
    [ReadOnly(false)]
    [Browsable(true)]
    public int defectID { get; set; }

    /// <summary>
    /// 缺陷名称
    /// </summary>
    [Category("1基本信息")]
    [Description("代表按此算法检出时的缺陷类型")]
    [DisplayName("缺陷名称")]
    [Browsable(true)]
    [ReadOnly(true)]
    public string defectClass { get; set; }

    /// <summary>
    /// 对比度 
    /// </summary>
    [Category("1基本信息")]
    [Description("要检测的缺陷是暗或亮")]
    [DisplayName("缺陷对比")]
    [Browsable(true)]
    public DefectContrast contrast { get; set; }

    /// <summary>
    /// 静态阈值
    /// </summary>
    [Category("2静态方法")]
    [Description("灰度下限")]
    [DisplayName("静态阈值")]
    [Browsable(false)]
    public long threshold { get; set; }

    /// <summary>
    /// 面积下限
    /// </summary>
    [Category("2静态方法")]
    [Description("面积大于此值被选出,负值不启用")]
    [DisplayName("面积下限")]
    [Browsable(true)]
    public double area { get; set; }

    /// <summary>
    /// 最小数量
    /// </summary>
    [Category("2静态方法")]
    [Description("缺陷数量大于此值被选出,0不启用")]
    [DisplayName("最小数量")]
    [Browsable(true)]
    public int num1 { get; set; }

    /// <summary>
    /// 静态检测区域边缘缩进
    /// </summary>
    [Category("2静态方法")]
    [Description("区域边缘缩进，防止误判")]
    [DisplayName("缩进")]
    [Browsable(true)]
    public int erovalue1 { get; set; }

    /// <summary>
    /// 通道1逻辑
    /// </summary>
    [Category("2静态方法")]
    [Description("多通道判断")]
    [DisplayName("通道1逻辑")]
    [Browsable(true)]
    public LogicType logicType1 { get; set; }

    /// <summary>
    /// 通道1差异值
    /// </summary>
    [Category("2静态方法")]
    [Description("多通道判断")]
    [DisplayName("通道1差异值")]
    [Browsable(true)]
    public int logicvalue1 { get; set; }

    /// <summary>
    /// 通道2逻辑
    /// </summary>
    [Category("2静态方法")]
    [Description("多通道判断")]
    [DisplayName("通道2逻辑")]
    [Browsable(true)]
    public LogicType logicType2 { get; set; }

    /// <summary>
    /// 通道2差异值
    /// </summary>
    [Category("2静态方法")]
    [Description("多通道判断")]
    [DisplayName("通道2差异值")]
    [Browsable(true)]
    public int logicvalue2 { get; set; }

    /// <summary>
    /// 通道3逻辑
    /// </summary>
    [Category("2静态方法")]
    [Description("多通道判断")]
    [DisplayName("通道3逻辑")]
    [Browsable(true)]
    public LogicType logicType3 { get; set; }

    /// <summary>
    /// 通道3差异值
    /// </summary>
    [Category("2静态方法")]
    [Description("多通道判断")]
    [DisplayName("通道3差异值")]
    [Browsable(true)]
    public int logicvalue3 { get; set; }

    /// <summary>
    /// 通道4逻辑
    /// </summary>
    [Category("2静态方法")]
    [Description("多通道判断")]
    [DisplayName("通道4逻辑")]
    [Browsable(true)]
    public LogicType logicType4 { get; set; }

    /// <summary>
    /// 通道4差异值
    /// </summary>
    [Category("2静态方法")]
    [Description("多通道判断")]
    [DisplayName("通道4差异值")]
    [Browsable(true)]
    public int logicvalue4 { get; set; }

    /// <summary>
    /// 检测数值输出类别
    /// </summary>
    [Category("1基本信息")]
    [Description("固焊项目检测数值输出类别")]
    [DisplayName("检测数值输出类别")]
    [Browsable(true)]
    public SolidWeldingDefectType SolidType { get; set; } = SolidWeldingDefectType.None;

    /// <summary>
    /// 是否拟合输出
    /// </summary>
    [Category("1基本信息")]
    [Description("静态面积ng是否拟合矩形输出显示效果")]
    [DisplayName("拟合矩形显示")]
    [Browsable(true)]
    public bool fitRect { get; set; } = false;


    /// <summary>
    /// 区域转换的模板序号 1-N
    /// </summary>
    [Category("1基本信息")]
    [Description("区域转换的模板序号1~N")]
    [DisplayName("模板序号")]
    [Browsable(true)]
    public int modelChannel { get; set; } = 1;


    /// <summary>
    /// 通道序号，主要为了多次拍照
    /// </summary>
    [Category("1基本信息")]
    [Description("检测通道1~4,指相机第n次拍到的照片")]
    [DisplayName("检测通道")]
    public int imgchannel { get; set; } = 1;


    /// <summary>
    /// 如果是彩色图片的情况，使用几种颜色空间
    /// </summary>
    [Category("1基本信息")]
    [Description("如果是彩色图片，则区分颜色空间")]
    [DisplayName("图片空间")]
    public ImageSpace imgSpace { get; set; } = ImageSpace.原始;


    /// <summary>
    /// 如果画了多个区域，计算面积总和或数量时是否分开计算
    /// </summary>
    [Category("2静态方法")]
    [Description("如果画了多个区域，在计算面积总和或数量是否分开计算")]
    [DisplayName("区域分开检测")]
    [Browsable(true)]
    public bool connInspect { get; set; } = false;


    /// <summary>
    /// 过滤掉不与边缘接触的缺陷
    /// </summary>
    [Category("2静态方法")]
    [Description("是否过滤不接触边缘的缺陷")]
    [DisplayName("过滤不接触边缘")]
    [Browsable(true)]
    public bool filterBorder { get; set; } = false;


    /// <summary>
    /// 阈值处理方式 普通-传统阈值处理方式;  循环-下限可大于上限处理，
    /// </summary>
    [Category("2静态方法")]
    [Description("普通-旧传统方法,循环-下限可比上限大,颜色RGB-多颜色空间组合,下同")]
    [DisplayName("阈值方法")]
    [Browsable(true)]
    public ThresholdType thresholdType { get; set; } = ThresholdType.普通;


    /// <summary>
    /// 灰度值低阈值，从0开始，负数表示不启用
    /// </summary>
    [Category("2静态方法")]
    [Description("第一组灰度下限，负数不启用")]
    [DisplayName("灰度下限1")]
    [Browsable(true)]
    public long thresholddown { get; set; } = 5;


    /// <summary>
    /// 灰度值高阈值，从0开始，负数表示不启用
    /// </summary>
    [Category("2静态方法")]
    [Description("第一组灰度上限，负数不启用")]
    [DisplayName("灰度上限1")]
    [Browsable(true)]
    public long thresholdup { get; set; } = 250;


    /// <summary>
    /// 灰度值低阈值，从0开始，负数表示不启用
    /// </summary>
    [Category("2静态方法")]
    [Description("第二组灰度下限，负数不启用")]
    [DisplayName("灰度下限2")]
    [Browsable(true)]
    public long thresholddown2 { get; set; } = -1;


    /// <summary>
    /// 灰度值高阈值，从0开始，负数表示不启用
    /// </summary>
    [Category("2静态方法")]
    [Description("第二组灰度上限，负数不启用")]
    [DisplayName("灰度上限2")]
    [Browsable(true)]
    public long thresholdup2 { get; set; } = -1;


    /// <summary>
    /// 灰度值低阈值，从0开始，负数表示不启用
    /// </summary>
    [Category("2静态方法")]
    [Description("第三组灰度下限，负数不启用")]
    [DisplayName("灰度下限3")]
    [Browsable(true)]
    public long thresholddown3 { get; set; } = -1;


    /// <summary>
    /// 灰度值高阈值，从0开始，负数表示不启用
    /// </summary>
    [Category("2静态方法")]
    [Description("第三组灰度上限，负数不启用")]
    [DisplayName("灰度上限3")]
    [Browsable(true)]
    public long thresholdup3 { get; set; } = -1;


    /// <summary>
    /// 颜色组合参数
    /// </summary>
    [Category("2静态方法")]
    [Description("颜色RGB,HSV参数")]
    [DisplayName("颜色灰度参数")]
    [Browsable(true)]
    public List<ColorPlus> colorPlus { get; set; } = new();



    /// <summary>
    /// 缺陷面积高阈值
    /// </summary>
    [Category("2静态方法")]
    [Description("面积大于此值被选出")]
    [DisplayName("面积上限")]
    [Browsable(true)]
    public double areaUp { get; set; } = 999999;

    /// <summary>
    /// 取反
    /// </summary>
    [Category("2静态方法")]
    [Description("满足面积逻辑为OK,否则为NG")]
    [DisplayName("面积逻辑取反")]
    [Browsable(true)]
    public bool areaReverse { get; set; } = false;


    /// <summary>
    /// 筛选操作
    /// </summary>
    [Category("2静态方法")]
    [Description("筛选操作")]
    [DisplayName("筛选操作")]
    [Browsable(true)]
    public SideSizeSelectType areaSelect { get; set; } = SideSizeSelectType.无操作;


    /// <summary>
    /// 是否启用面积去除功能
    /// </summary>
    [Category("2静态方法")]
    [Description("是否启用面积去除功能(大小边检测芯片部分)")]
    [DisplayName("面积去除")]
    [Browsable(true)]
    public bool areaReduce { get; set; } = false;


    /// <summary>
    /// 区域内绝对灰度下限值
    /// </summary>
    [Category("2静态方法")]
    [Description("面积去除灰度下限")]
    [DisplayName("面积去除灰度下限")]
    [Browsable(true)]
    public double areaReduceThreMin { get; set; } = 220;

    /// <summary>
    /// 区域内绝对灰度上限值
    /// </summary>
    [Category("2静态方法")]
    [Description("面积去除灰度上限")]
    [DisplayName("面积去除灰度上限")]
    [Browsable(true)]
    public double areaReduceThreMax { get; set; } = 255;


    /// <summary>
    /// 面积去除计算空间
    /// </summary>
    [Category("2静态方法")]
    [Description("面积去除计算空间")]
    [DisplayName("面积去除计算空间")]
    [Browsable(true)]
    public ImageSpace areaReduceSpace { get; set; } = ImageSpace.原始;


    /// <summary>
    /// 判断面积比例时单颗面积需大于此值
    /// </summary>
    [Category("2静态方法")]
    [Description("判断面积比例时单颗面积需大于此值")]
    [DisplayName("比例之最小面积")]
    [Browsable(true)]
    public int areaScalearea { get; set; } = 0;


    /// <summary>
    /// 缺陷面积除以区域面积的比例，大于此值被选出，0不启用
    /// </summary>
    [Category("2静态方法")]
    [Description("面积比例大于此值被选出,0不启用")]
    [DisplayName("面积比例")]
    [Browsable(true)]
    public double areaScale { get; set; } = 25;

    /// <summary>
    /// 计算面积比例时的基准区域ID
    /// </summary>
    [Category("2静态方法")]
    [Description("计算面积比例时基准区域ID")]
    [DisplayName("比例区域ID")]
    [Browsable(true)]
    public int baseRegion { get; set; } = 0;


    /// <summary>
    /// 取反
    /// </summary>
    [Category("2静态方法")]
    [Description("满足面积比例逻辑为OK,否则为NG")]
    [DisplayName("面积比例逻辑取反")]
    [Browsable(true)]
    public bool areaScaleReverse { get; set; } = false;


    /// <summary>
    /// 缺陷面积累加
    /// </summary>
    [Category("2静态方法")]
    [Description("判断面积累加时单颗面积需大于此值")]
    [DisplayName("累加之最小面积")]
    [Browsable(true)]
    public int areaAddarea { get; set; } = 0;

    /// <summary>
    /// 缺陷面积累加
    /// </summary>
    [Category("2静态方法")]
    [Description("面积累加大于此值被选出,0不启用")]
    [DisplayName("面积累加下限")]
    [Browsable(true)]
    public double areaAdd { get; set; } = 500;

    /// <summary>
    /// 缺陷面积累加高阈值
    /// </summary>
    [Category("2静态方法")]
    [Description("面积累加大于此值被选出")]
    [DisplayName("面积累加上限")]
    [Browsable(true)]
    public double areaAddMax { get; set; } = 99999;


    /// <summary>
    /// 取反
    /// </summary>
    [Category("2静态方法")]
    [Description("满足面积累加逻辑为OK,否则为NG")]
    [DisplayName("面积累加逻辑取反")]
    [Browsable(true)]
    public bool areaAddReverse { get; set; } = false;


    /// <summary>
    /// 判断瑕疵数量时单颗面积需大于此值
    /// </summary>
    [Category("2静态方法")]
    [Description("判断瑕疵数量时单颗面积需大于此值")]
    [DisplayName("数量之最小面积")]
    [Browsable(true)]
    public int num1area { get; set; } = 0;


    /// <summary>
    /// 取反
    /// </summary>
    [Category("2静态方法")]
    [Description("满足数量逻辑为OK,否则为NG")]
    [DisplayName("数量逻辑取反")]
    [Browsable(true)]
    public bool num1Reverse { get; set; } = false;


    /// <summary>
    /// 多空间判断逻辑
    /// </summary>
    [Category("2静态方法")]
    [Description("多空间判断")]
    [DisplayName("空间逻辑")]
    [Browsable(true)]
    public List<SpaceLogic> SpaceLogics { get; set; } = new();


    /// <summary>
    /// 是否开启动态方法
    /// </summary>
    [Category("3动态方法")]
    [Description("是否开启动态检测(耗时)")]
    [DisplayName("启用动态")]
    [Browsable(true)]
    public bool funenable { get; set; }


    /// <summary>
    /// 动态检测方法的类型
    /// </summary>
    [Category("3动态方法")]
    [Description("动态方法的类型，Mean—均值法，Median—中值法，Gray—灰度形态法，Standard—标准差法")]
    [DisplayName("方法类型")]
    [Browsable(true)]
    public FunType funtype { get; set; }

    /// <summary>
    /// 动态检测中预处理滤波器宽度
    /// </summary>
    [Category("3动态方法")]
    [Description("预处理滤波器宽度")]
    [DisplayName("矩阵宽度")]
    [Browsable(true)]
    public int matrixwidth { get; set; }

    /// <summary>
    /// 动态检测中预处理滤波器高度
    /// </summary>
    [Category("3动态方法")]
    [Description("预处理滤波器高度")]
    [DisplayName("矩阵高度")]
    [Browsable(true)]
    public int matrixheight { get; set; }

    /// <summary>
    /// 动态检测中缺陷宽度阈值，大于此值则认为缺陷
    /// </summary>
    [Category("3动态方法")]
    [Description("缺陷宽度大于此值被选出")]
    [DisplayName("宽度")]
    [Browsable(false)]
    public double widthfun { get; set; }

    /// <summary>
    /// 动态检测中缺陷高度阈值，大于此值则认为缺陷
    /// </summary>
    [Category("3动态方法")]
    [Description("缺陷高度大于此值被选出")]
    [DisplayName("高度")]
    [Browsable(false)]
    public double heightfun { get; set; }

    /// <summary>
    /// 动态检测中缺陷的面积阈值，大于此值则认为是缺陷
    /// </summary>
    [Category("3动态方法")]
    [Description("缺陷面积大于此值被选出")]
    [DisplayName("面积下限")]
    [Browsable(true)]
    public double areafun { get; set; }

    /// <summary>
    /// 动态检测中缺陷的个数阈值，大于此值认为是缺陷
    /// </summary>
    [Category("3动态方法")]
    [Description("缺陷个数大于此值被选出")]
    [DisplayName("最小数量")]
    [Browsable(true)]
    public int num2 { get; set; }


    /// <summary>
    /// 动态阈值，灰度差，调大宽松
    /// </summary>
    [Category("3动态方法")]
    [Description("灰度差,标准值为12，调大宽松")]
    [DisplayName("动态阈值")]
    [Browsable(true)]
    public long threfun { get; set; } = 12;


    /// <summary>
    /// 动态域缩放参数，缩小区域
    /// </summary>
    [Category("3动态方法")]
    [Description("区域边缘缩进，防止误判")]
    [DisplayName("缩进")]
    [Browsable(true)]
    public int erovalue2 { get; set; }


    /// <summary>
    /// 动态域缩放区域是否填补为区域的平均值
    /// </summary>
    [Category("3动态方法")]
    [Description("是否将检测区域的周围区域填充为平均灰度")]
    [DisplayName("是否填充")]
    [Browsable(false)]
    public bool isfill { get; set; }


    /// <summary>
    /// 相邻缺陷连接的像素大小
    /// </summary>
    [Category("4缺陷处理")]
    [Description("按此像素大小对相邻缺陷连接")]
    [DisplayName("缺陷连接")]
    [Browsable(true)]
    public double closevalue { get; set; }

    /// <summary>
    /// 相邻缺陷断开的像素大小
    /// </summary>
    [Category("4缺陷处理")]
    [Description("按此像素大小对相邻缺陷断开")]
    [DisplayName("缺陷断开")]
    [Browsable(true)]
    public double openvalue { get; set; }

    /// <summary>
    /// 是否启用邻域过滤
    /// </summary>
    [Category("6邻域过滤")]
    [Description("是否启用邻域过滤功能，只对静态面积有效")]
    [DisplayName("邻域过滤")]
    [Browsable(true)]
    public bool NeiberEnabled { get; set; }

    /// <summary>
    /// 邻域偏移距离
    /// </summary>
    [Category("6邻域过滤")]
    [Description("按照此值离中心点向外移动区域后再判断")]
    [DisplayName("偏移距离")]
    [Browsable(true)]
    public double OffSetValue { get; set; }

    /// <summary>
    /// 偏移后区域灰度下限
    /// </summary>
    [Category("6邻域过滤")]
    [Description("偏移后区域灰度下限")]
    [DisplayName("灰度下限")]
    [Browsable(true)]
    public int NeiberThreDown { get; set; }

    /// <summary>
    /// 偏移后区域灰度上限
    /// </summary>
    [Category("6邻域过滤")]
    [Description("偏移后区域灰度上限")]
    [DisplayName("灰度上限")]
    [Browsable(true)]
    public int NeiberThreUp { get; set; }

    /// <summary>
    /// 是否显示邻域区域
    /// </summary>
    [Category("6邻域过滤")]
    [Description("处理后结果显示转换之后的瑕疵邻域区域")]
    [DisplayName("显示邻域区域")]
    [Browsable(true)]
    public bool ShowNeiber { get; set; }


    /// <summary>
    /// 判断面积比例时单颗面积需大于此值
    /// </summary>
    [Category("2静态方法")]
    [Description("判断面积比例时单颗面积需大于此值")]
    [DisplayName("比例之最小面积")]
    [Browsable(true)]
    public int areafunScalearea { get; set; } = 0;

    /// <summary>
    /// 面积比例大于此值被选出
    /// </summary>
    [Category("3动态方法")]
    [Description("面积比例大于此值被选出")]
    [DisplayName("面积比例")]
    [Browsable(true)]
    public double areafunScale { get; set; } = 25;



    /// <summary>
    /// 判断面积累加时单颗面积需大于此值
    /// </summary>
    [Category("2静态方法")]
    [Description("判断面积累加时单颗面积需大于此值")]
    [DisplayName("累加之最小面积")]
    [Browsable(true)]
    public int areafunAddarea { get; set; } = 0;

    /// <summary>
    /// 面积累加大于此值被选出
    /// </summary>
    [Category("3动态方法")]
    [Description("面积累加大于此值被选出")]
    [DisplayName("面积累加")]
    [Browsable(true)]
    public double areafunAdd { get; set; } = 500;

    /// <summary>
    /// 判断瑕疵数量时单颗面积需大于此值
    /// </summary>
    [Category("2静态方法")]
    [Description("判断瑕疵数量时单颗面积需大于此值")]
    [DisplayName("数量之最小面积")]
    [Browsable(true)]
    public int num2area { get; set; } = 0;

    /// <summary>
    /// 判断条件
    /// </summary>
    [Category("5特征筛选")]
    [Description("判断条件")]
    [DisplayName("判断条件")]
    [Browsable(true)]
    public ConditionType Condition { get; set; } = ConditionType.满足任意一个;
    /// <summary>
    /// 满足条件结果反向
    /// </summary>
    [Category("5特征筛选")]
    [Description("特征筛选结果反向")]
    [DisplayName("特征筛选结果反向")]
    [Browsable(true)]
    public bool ConditionRevers { get; set; } = false;

    /// <summary>
    /// 圆满度启用判断
    /// </summary>
    [Category("5特征筛选")]
    [Description("是否进行圆满度判断")]
    [DisplayName("圆满度启用")]
    [Browsable(true)]
    public bool RoundnessEnable { get; set; } = true;

    /// <summary>
    /// 圆满度下限
    /// </summary>
    [Category("5特征筛选")]
    [Description("圆满度Roundness下限")]
    [DisplayName("圆满度下限")]
    [Browsable(true)]
    public double RoundnessDown { get; set; } = 0;

    /// <summary>
    /// 圆满度上限
    /// </summary>
    [Category("5特征筛选")]
    [Description("圆满度Roundness上限")]
    [DisplayName("圆满度上限")]
    [Browsable(true)]
    public double RoundnessUp { get; set; } = 2000;

    /// <summary>
    /// 紧密度启用判断
    /// </summary>
    [Category("5特征筛选")]
    [Description("是否进行紧密度判断")]
    [DisplayName("紧密度启用")]
    [Browsable(true)]
    public bool CompactnessEnable { get; set; } = true;

    /// <summary>
    /// 紧密度下限
    /// </summary>
    [Category("5特征筛选")]
    [Description("紧密度Compactness下限")]
    [DisplayName("紧密度下限")]
    [Browsable(true)]
    public double CompactnessDown { get; set; } = 0;

    /// <summary>
    /// 紧密度上限
    /// </summary>
    [Category("5特征筛选")]
    [Description("紧密度Compactness上限")]
    [DisplayName("紧密度上限")]
    [Browsable(true)]
    public double CompactnessUp { get; set; } = 3000;

    /// <summary>
    /// 空洞数启用判断
    /// </summary>
    [Category("5特征筛选")]
    [Description("是否进行空洞数判断")]
    [DisplayName("空洞数启用")]
    [Browsable(true)]
    public bool HolenumEnable { get; set; } = true;
    /// <summary>
    /// 空洞数下限
    /// </summary>
    [Category("5特征筛选")]
    [Description("空洞数hole_num下限")]
    [DisplayName("空洞数下限")]
    [Browsable(true)]
    public double HolenumDown { get; set; } = 0;

    /// <summary>
    /// 空洞数上限
    /// </summary>
    [Category("5特征筛选")]
    [Description("空洞数hole_num上限")]
    [DisplayName("空洞数上限")]
    [Browsable(true)]
    public double HolenumUp { get; set; } = 2000;

    /// <summary>
    /// 空洞面积启用判断
    /// </summary>
    [Category("5特征筛选")]
    [Description("是否进行空洞面积判断")]
    [DisplayName("空洞面积启用")]
    [Browsable(true)]
    public bool HoleAreaEnable { get; set; } = true;

    /// <summary>
    /// 空洞面积下限
    /// </summary>
    [Category("5特征筛选")]
    [Description("空洞面积hole_area下限")]
    [DisplayName("空洞面积下限")]
    [Browsable(true)]
    public double HoleAreaDown { get; set; } = 0;

    /// <summary>
    /// 空洞面积上限
    /// </summary>
    [Category("5特征筛选")]
    [Description("空洞面积hole_area上限")]
    [DisplayName("空洞面积上限")]
    [Browsable(true)]
    public double HoleAreaUp { get; set; } = 2000;

    /// <summary>
    /// 圆度启用判断
    /// </summary>
    [Category("5特征筛选")]
    [Description("是否进行圆度判断")]
    [DisplayName("圆度启用")]
    [Browsable(true)]
    public bool CircularityEnable { get; set; } = true;

    /// <summary>
    /// 圆度下限
    /// </summary>
    [Category("5特征筛选")]
    [Description("圆度cirularity下限")]
    [DisplayName("圆度下限")]
    [Browsable(true)]
    public double CircularityDown { get; set; } = 0;

    /// <summary>
    /// 圆度上限
    /// </summary>
    [Category("5特征筛选")]
    [Description("圆度cirularity上限")]
    [DisplayName("圆度上限")]
    [Browsable(true)]
    public double CircularityUp { get; set; } = 1;


    /// <summary>
    /// 凸度启用判断
    /// </summary>
    [Category("5特征筛选")]
    [Description("是否进行凸度判断")]
    [DisplayName("凸度启用")]
    [Browsable(true)]
    public bool ConvextyEnable { get; set; } = true;
    /// <summary>
    /// 凸度下限
    /// </summary>
    [Category("5特征筛选")]
    [Description("凸度convexty下限")]
    [DisplayName("凸度下限")]
    [Browsable(true)]
    public double ConvextyDown { get; set; } = 0;
    /// <summary>
    /// 凸度上限
    /// </summary>
    [Category("5特征筛选")]
    [Description("凸度convexty上限")]
    [DisplayName("凸度上限")]
    [Browsable(true)]
    public double ConvextyUp { get; set; } = 1;

    /// <summary>
    /// 矩形度启用判断
    /// </summary>
    [Category("5特征筛选")]
    [Description("是否进行矩形度判断")]
    [DisplayName("矩形度启用")]
    [Browsable(true)]
    public bool RectangularityEnable { get; set; } = true;
    /// <summary>
    /// 矩形度下限
    /// </summary>
    [Category("5特征筛选")]
    [Description("矩形度rectangularity下限")]
    [DisplayName("矩形度下限")]
    [Browsable(true)]
    public double RectangularityDown { get; set; } = 0;
    /// <summary>
    /// 矩形度上限
    /// </summary>
    [Category("5特征筛选")]
    [Description("矩形度rectangularity上限")]
    [DisplayName("矩形度上限")]
    [Browsable(true)]
    public double RectangularityUp { get; set; } = 1;

    /// <summary>
    /// 矩形长度启用判断
    /// </summary>
    [Category("5特征筛选")]
    [Description("是否进行矩形长度判断")]
    [DisplayName("矩形长度启用")]
    [Browsable(true)]
    public bool Rect2_len1Enable { get; set; } = true;
    /// <summary>
    /// 矩形长度下限
    /// </summary>
    [Category("5特征筛选")]
    [Description("矩形长度rect2_len1下限")]
    [DisplayName("矩形长度下限")]
    [Browsable(true)]
    public double Rect2_len1Down { get; set; } = 0;
    /// <summary>
    /// 矩形长度上限
    /// </summary>
    [Category("5特征筛选")]
    [Description("矩形长度rect2_len1上限")]
    [DisplayName("矩形长度上限")]
    [Browsable(true)]
    public double Rect2_len1Up { get; set; } = 2000;
    /// <summary>
    /// 矩形宽度启用判断
    /// </summary>
    [Category("5特征筛选")]
    [Description("是否进行矩形宽度判断")]
    [DisplayName("矩形宽度启用")]
    [Browsable(true)]
    public bool Rect2_len2Enable { get; set; } = true;
    /// <summary>
    /// 矩形宽度下限
    /// </summary>
    [Category("5特征筛选")]
    [Description("矩形宽度rect2_len1下限")]
    [DisplayName("矩形宽度下限")]
    [Browsable(true)]
    public double Rect2_len2Down { get; set; } = 0;
    /// <summary>
    /// 矩形宽度上限
    /// </summary>
    [Category("5特征筛选")]
    [Description("矩形宽度rect2_len1上限")]
    [DisplayName("矩形宽度上限")]
    [Browsable(true)]
    public double Rect2_len2Up { get; set; } = 2000;
    /// <summary>
    /// 矩形长宽比启用判断
    /// </summary>
    [Category("5特征筛选")]
    [Description("是否进行矩形长宽比判断")]
    [DisplayName("矩形长宽比启用")]
    [Browsable(true)]
    public bool Rect2_rateEnable { get; set; } = true;
    /// <summary>
    /// 矩形长宽比下限
    /// </summary>
    [Category("5特征筛选")]
    [Description("矩形长宽比rect2_len1/rect2_len2下限")]
    [DisplayName("矩形长宽比")]
    [Browsable(true)]
    public double Rect2_rateDown { get; set; } = 0;
    /// <summary>
    /// 矩形长宽比上限
    /// </summary>
    [Category("5特征筛选")]
    [Description("矩形长宽比rect2_len1/rect2_len2上限")]
    [DisplayName("矩形长宽比上限")]
    [Browsable(true)]
    public double Rect2_rateUp { get; set; } = 2000;
    /// <summary>
    /// 矩形角度启用判断
    /// </summary>
    [Category("5特征筛选")]
    [Description("是否进行矩形角度判断")]
    [DisplayName("矩形角度启用")]
    [Browsable(true)]
    public bool Rect2_angleEnable { get; set; } = true;
    /// <summary>
    /// 矩形角度下限
    /// </summary>
    [Category("5特征筛选")]
    [Description("矩形角度rect2_angle下限")]
    [DisplayName("矩形角度下限")]
    [Browsable(true)]
    public double Rect2_angleDown { get; set; } = -90;
    /// <summary>
    /// 矩形角度上限
    /// </summary>
    [Category("5特征筛选")]
    [Description("矩形角度rect2_angle上限")]
    [DisplayName("矩形角度上限")]
    [Browsable(true)]
    public double Rect2_angleUp { get; set; } = 90;


    /// <summary>
    /// 从区域边界到中心的距离的偏差是否开启判断
    /// </summary>
    [Category("5特征筛选")]
    [Description("从区域边界到中心的距离的偏差")]
    [DisplayName("中心距偏差")]
    [Browsable(true)]
    public bool Dis_devEnabled { get; set; } = true;
    /// <summary>
    /// 从区域边界到中心的距离的偏差
    /// </summary>
    [Category("5特征筛选")]
    [Description("从区域边界到中心的距离的偏差")]
    [DisplayName("中心距偏差下限")]
    [Browsable(true)]
    public double Dis_devDown { get; set; } = 0;

    /// <summary>
    /// 从区域边界到中心的距离的偏差
    /// </summary>
    [Category("5特征筛选")]
    [Description("从区域边界到中心的距离的偏差")]
    [DisplayName("中心距偏差上限")]
    [Browsable(true)]
    public double Dis_devUp { get; set; } = 2000;


    /// <summary>
    /// 骨架长度是否开启判断
    /// </summary>
    [Category("5特征筛选")]
    [Description("从区域边界到中心的距离的偏差")]
    [DisplayName("骨架长度")]
    [Browsable(true)]
    public bool SkeletonEnabled { get; set; } = true;
    /// <summary>
    /// 骨架长度下限
    /// </summary>
    [Category("5特征筛选")]
    [Description("从区域边界到中心的距离的偏差")]
    [DisplayName("骨架长度下限")]
    [Browsable(true)]
    public double SkeletonDown { get; set; } = 0;

    /// <summary>
    /// 骨架长度上限
    /// </summary>
    [Category("5特征筛选")]
    [Description("从区域边界到中心的距离的偏差")]
    [DisplayName("骨架长度上限")]
    [Browsable(true)]
    public double SkeletonUp { get; set; } = 2000;
}
