namespace Calnoren.Common.Model
{
    /// <summary>
    /// 关键资源映射
    /// </summary>
    public static class ResourceMapper
    {
        // 登录管理
        /// <summary>
        /// 登录
        /// </summary>
        public const string LoginIn = "LoginIn";
        /// <summary>
        /// 退出
        /// </summary>
        public const string LoginOut = "LoginOut";

        // 界面
        /// <summary>
        /// 布局
        /// </summary>
        public const string LayoutSetting = "LayoutSetting";
        /// <summary>
        /// 重置布局
        /// </summary>
        public const string ResetLayout = "ResetLayout";
        /// <summary>
        /// 保存布局
        /// </summary>
        public const string SaveLayout = "SaveLayout";
        /// <summary>
        /// 冻结布局
        /// </summary>
        public const string FreezeLayout = "FreezeLayout";

        /// <summary>
        /// 程序名称
        /// </summary>
        public const string ProgramDescription = "ProgramDescription";
        /// <summary>
        /// 界面标题
        /// </summary>
        public const string UI_Title = "UI_Title";
        /// <summary>
        /// 界面子标题
        /// </summary>
        public const string UI_SubTitle = "UI_SubTitle";
        /// <summary>
        /// 选择工艺标签
        /// </summary>
        public const string SelectProcess = "SelectProcess";
        /// <summary>
        /// 选择产品标签
        /// </summary>
        public const string SelectProduct = "SelectProduct";
        /// <summary>
        /// 启动工艺
        /// </summary>
        public const string StartProcess = "StartProcess";
        /// <summary>
        /// 停止工艺
        /// </summary>
        public const string StopProcess = "StopProcess";

        // 界面关键资源
        #region 界面关键资源
        /// <summary>
        /// 创建新配置
        /// </summary>
        public const string FrmConfig_CreateNewConfig = "FrmConfig_CreateNewConfig";
        /// <summary>
        /// 重载
        /// </summary>
        public const string FrmConfig_Reload = "FrmConfig_Reload";
        /// <summary>
        /// 保存
        /// </summary>
        public const string FrmConfig_Save = "FrmConfig_Save";

        /// <summary>
        /// 算法切换
        /// </summary>
        public const string FrmConfig_ResetAlgorithem = "FrmConfig_ResetAlgorithem";

        /// <summary>
        /// 启动时间
        /// </summary>
        public const string FrmOEE_StartTime = "FrmOEE_StartTime";
        /// <summary>
        /// 运行时间
        /// </summary>
        public const string FrmOEE_RunTime = "FrmOEE_RunTime";
        /// <summary>
        /// 总时长
        /// </summary>
        public const string FrmOEE_TotalTime = "FrmOEE_TotalTime";
        /// <summary>
        /// 待机时间
        /// </summary>
        public const string FrmOEE_IdleTime = "FrmOEE_IdleTime";
        /// <summary>
        /// 停机时间
        /// </summary>
        public const string FrmOEE_DownTime = "FrmOEE_DownTime";
        /// <summary>
        /// 检测总数
        /// </summary>
        public const string FrmOEE_Total = "FrmOEE_Total";
        /// <summary>
        /// 理想UPH
        /// </summary>
        public const string FrmOEE_IdealUPH = "FrmOEE_IdealUPH";
        /// <summary>
        /// 清空
        /// </summary>
        public const string FrmOEE_Reset = "FrmOEE_Reset";
        /// <summary>
        /// 刷新
        /// </summary>
        public const string FrmOEE_Refresh = "FrmOEE_Refresh";

        /// <summary>
        /// 当前产品
        /// </summary>
        public const string FrmSummary_CurrentProducts = "FrmSummary_CurrentProducts";
        /// <summary>
        /// 当前缺陷分析
        /// </summary>
        public const string FrmSummary_CurrentDefects = "FrmSummary_CurrentDefects";
        /// <summary>
        /// 累计产品
        /// </summary>
        public const string FrmSummary_HistoryProducts = "FrmSummary_HistoryProducts";
        /// <summary>
        /// 累计缺陷分析
        /// </summary>
        public const string FrmSummary_HistoryDefects = "FrmSummary_HistoryDefects";

        /// <summary>
        /// 工艺
        /// </summary>
        public const string Log_Process = "Log_Process";
        /// <summary>
        /// 提示
        /// </summary>
        public const string LogLevel_Assist = "LogLevel_Assist";
        /// <summary>
        /// 描述
        /// </summary>
        public const string LogLevel_Detail = "LogLevel_Detail";
        /// <summary>
        /// 信息
        /// </summary>
        public const string LogLevel_Information = "LogLevel_Information";
        /// <summary>
        /// 指令
        /// </summary>
        public const string LogLevel_Action = "LogLevel_Action";
        /// <summary>
        /// 错误
        /// </summary>
        public const string LogLevel_Error = "LogLevel_Error";
        /// <summary>
        /// 警告
        /// </summary>
        public const string LogLevel_Warning = "LogLevel_Warning";
        /// <summary>
        /// 异常
        /// </summary>
        public const string LogLevel_Exception = "LogLevel_Exception";
        /// <summary>
        /// 日志等级
        /// </summary>
        public const string FrmLog_LogLevel = "FrmLog_LogLevel";
        /// <summary>
        /// 日志来源
        /// </summary>
        public const string FrmLog_LogSource = "FrmLog_LogSource";
        /// <summary>
        /// 清空
        /// </summary>
        public const string FrmLog_ClearLog = "FrmLog_ClearLog";

        /// <summary>
        /// 调用设备
        /// </summary>
        public const string FrmInvoke_InvokeDevice = "FrmInvoke_InvokeDevice";
        /// <summary>
        /// 来源设备
        /// </summary>
        public const string FrmInvoke_SourceDevice = "FrmInvoke_SourceDevice";
        /// <summary>
        /// 调用方法
        /// </summary>
        public const string FrmInvoke_InvokeMethod = "FrmInvoke_InvokeMethod";
        /// <summary>
        /// 单次运行
        /// </summary>
        public const string FrmInvoke_InvokeAction = "FrmInvoke_InvokeAction";

        /// <summary>
        /// 登录管理
        /// </summary>
        public const string FrmLogin_Title = "FrmLogin_Title";
        /// <summary>
        /// 密码  
        /// </summary>
        public const string FrmLogin_LablePwd = "FrmLogin_LablePwd";
        /// <summary>
        /// 登录
        /// </summary>
        public const string FrmLogin_Login = "FrmLogin_Login";
        /// <summary>
        /// 退出
        /// </summary>
        public const string FrmLogin_Logout = "FrmLogin_Logout";
        /// <summary>
        /// 取消
        /// </summary>
        public const string FrmLogin_Cancel = "FrmLogin_Cancel";
        /// <summary>
        /// 确认
        /// </summary>
        public const string FrmLogin_Confirm = "FrmLogin_Confirm";

        /// <summary>
        /// 报警
        /// </summary>
        public const string Menu_Alarm = "Menu_Alarm";
        /// <summary>
        /// 报警查询
        /// </summary>
        public const string Menu_AlarmQuery = "Menu_AlarmQuery";
        /// <summary>
        /// 标定
        /// </summary>
        public const string Menu_Calib = "Menu_Calib";
        /// <summary>
        /// 配置管理
        /// </summary>
        public const string Menu_Config = "Menu_Config";
        /// <summary>
        /// 日志信息
        /// </summary>
        public const string Menu_Log = "Menu_Log";
        /// <summary>
        /// OEE
        /// </summary>
        public const string Menu_OEE = "Menu_OEE";
        /// <summary>
        /// 操作
        /// </summary>
        public const string Menu_Operation = "Menu_Operation";
        /// <summary>
        /// 最近100条
        /// </summary>
        public const string Menu_Recent100 = "Menu_Recent100";
        /// <summary>
        /// 统计分析
        /// </summary>
        public const string Menu_Summary = "Menu_Summary";
        /// <summary>
        /// 调试
        /// </summary>
        public const string Menu_Test = "Menu_Test";
        /// <summary>
        /// 打开
        /// </summary>
        public const string Menu_OpenFile = "Menu_OpenFile";
        /// <summary>
        /// 保存
        /// </summary>
        public const string Menu_SaveFile = "Menu_SaveFile";
        /// <summary>
        /// 退出
        /// </summary>
        public const string Menu_Exit = "Menu_Exit";
        /// <summary>
        /// 版本信息
        /// </summary>
        public const string Menu_FileVersion = "Menu_FileVersion";
        /// <summary>
        /// 文件
        /// </summary>
        public const string File = "File";
        /// <summary>
        /// 状态
        /// </summary>
        public const string Status = "Status";
        /// <summary>
        /// 设备
        /// </summary>
        public const string Device = "Device";
        /// <summary>
        /// 系统信息
        /// </summary>
        public const string SystemInfo = "SystemInfo";
        /// <summary>
        /// 统计信息
        /// </summary>
        public const string DataStatistic = "DataStatistic";
        /// <summary>
        /// 帮助
        /// </summary>
        public const string Help = "Help";
        #endregion

        // 界面配置
        #region 界面配置
        /// <summary>
        /// 工站设置
        /// </summary>
        public const string StationSetting = "StationSetting";

        /// <summary>
        /// 工站号
        /// </summary>
        public const string StationCode = "StationCode";
        /// <summary>
        /// 工站号的表述
        /// </summary>
        public const string StationDesc = "StationDesc";

        /// <summary>
        /// 设备设置
        /// </summary>
        public const string DeviceSetting = "DeviceSetting";
        /// <summary>
        /// 相机
        /// </summary>
        public const string Cameras = "Cameras";
        /// <summary>
        /// PLC
        /// </summary>
        public const string PLCSs = "PLCs";
        /// <summary>
        /// 其他设备
        /// </summary>
        public const string OtherDevices = "OtherDevices";
        /// <summary>
        /// 全局设置
        /// </summary>
        public const string GlobalSetting = "GlobalSetting";
        /// <summary>
        /// 本地图片
        /// </summary>
        public const string ImageOffline = "ImageOffline";

        /// <summary>
        /// 本地图片的表述
        /// </summary>
        public const string ImageOfflineDesc = "ImageOfflineDesc";

        /// <summary>
        /// 演示模式
        /// </summary>
        public const string DemoMode = "DemoMode";
        /// <summary>
        /// 演示模式的表述
        /// </summary>
        public const string DemoModeDesc = "DemoModeDesc";

        /// <summary>
        /// 日志设置
        /// </summary>
        public const string LogSetting = "LogSetting";
        /// <summary>
        /// 是否启用日志
        /// </summary>
        public const string IsLogEnabled = "IsLogEnabled";
        /// <summary>
        /// 是否启用日志的表述
        /// </summary>
        public const string IsLogEnabledDesc = "IsLogEnabledDesc";
        /// <summary>
        /// 日志的保存的时间限制
        /// </summary>
        public const string LogFileSizeLimit = "LogFileSizeLimit";
        /// <summary>
        /// 日志的保存的时间限制的表述
        /// </summary>
        public const string LogFileSizeLimitDesc = "LogFileSizeLimitDesc";
        /// <summary>
        /// 日志的等级选择
        /// </summary>
        public const string DefaultLogLevel = "DefaultLogLevel";
        /// <summary>
        /// 日志的等级选择说明
        /// </summary>
        public const string DefaultLogLevelDesc = "DefaultLogLevelDesc";
        /// <summary>
        /// 日志的路径
        /// </summary>
        public const string LogPath = "LogPath";
        /// <summary>
        /// 日志的路径的表述
        /// </summary>
        public const string LogPathDesc = "LogPathDesc";

        /// <summary>
        /// 操作配置
        /// </summary>
        public const string OperationConfigs = "OperationConfigs";
        /// <summary>
        /// 监测集合的表述
        /// </summary>
        public const string MonitorSetCollectionDesc = "MonitorSetCollectionDesc";
        /// <summary>
        /// 监测集合
        /// </summary>
        public const string MonitorSetCollection = "MonitorSetCollection";

        /// <summary>
        /// OEE设置
        /// </summary>
        public const string OEESetting = "OEESetting";
        /// <summary>
        /// 判定空闲的时间阈值
        /// </summary>
        public const string IdleTimeThreshold = "IdleTimeThreshold";
        /// <summary>
        /// 判定空闲的时间阈值描述
        /// </summary>
        public const string IdleTimeThresholdDesc = "IdleTimeThresholdDesc";
        /// <summary>
        /// 理想UPH
        /// </summary>
        public const string IdealUPH = "IdealUPH";
        /// <summary>
        /// 描述
        /// </summary>
        public const string IdealUPHDesc = "IdealUPHDesc";
        /// <summary>
        /// OEE数据是否保存
        /// </summary>
        public const string OEEDataSaved = "OEEDataSaved";
        /// <summary>
        /// OEE数据是否保存的表述
        /// </summary>
        public const string OEEDataSavedDesc = "OEEDataSavedDesc";

        /// <summary>
        /// 检测相关
        /// </summary>
        public const string DetectRelated = "DetectRelated";

        /// <summary>
        /// 缺陷开关
        /// </summary>
        public const string DefectSwitches = "DefectSwitches";
        /// <summary>
        /// 缺陷开关
        /// </summary>
        public const string DefectSwitchesDesc = "DefectSwitchesDesc";

        /// <summary>
        /// 规格集合
        /// </summary>
        public const string SpecCollection = "SpecCollection";
        /// <summary>
        /// 规格集合
        /// </summary>
        public const string SpecCollectionDesc = "SpecCollectionDesc";
        /// <summary>
        /// 规格显示设置
        /// </summary>
        public const string SpecDisplaySettings = "SpecDisplaySettings";
        /// <summary>
        /// 规格显示设置
        /// </summary>
        public const string SpecDisplaySettingsDesc = "SpecDisplaySettingsDesc";

        /// <summary>
        /// 自动删除
        /// </summary>
        public const string AutoDelete = "AutoDelete";
        /// <summary>
        /// 删除选项
        /// </summary>
        public const string DeleteOptions = "DeleteOptions";
        /// <summary>
        /// 删除选项
        /// </summary>
        public const string DeleteOptionsDesc = "DeleteOptionsDesc";
        /// <summary>
        /// 缺陷分类
        /// </summary>
        public const string DefectCategory = "DefectCategory";
        /// <summary>
        /// 缺陷分类集合
        /// </summary>
        public const string DefectClassCollection = "DefectClassCollection";
        /// <summary>
        /// 缺陷分类集合
        /// </summary>
        public const string DefectClassCollectionDesc = "DefectClassCollectionDesc";

        /// <summary>
        /// 通用设置
        /// </summary>
        public const string CommonSetting = "CommonSetting";
        /// <summary>
        /// 规格代码
        /// </summary>
        public const string SpecCode = "SpecCode";
        /// <summary>
        /// 启停状态
        /// </summary>
        public const string EnableStatus = "EnableStatus";
        /// <summary>
        /// 启停状态
        /// </summary>
        public const string EnableStatusDesc = "EnableStatusDesc";

        /// <summary>
        /// 标准设置
        /// </summary>
        public const string StandardSetting = "StandardSetting";
        /// <summary>
        /// 标准值
        /// </summary>
        public const string StandardValue = "StandardValue";
        /// <summary>
        /// 上公差
        /// </summary>
        public const string TolPositive = "TolPositive";
        /// <summary>
        /// 下公差
        /// </summary>
        public const string TolNegative = "TolNegative";
        /// <summary>
        /// 标准值描述
        /// </summary>
        public const string StandardValueDesc = "StandardValueDesc";
        /// <summary>
        /// 上公差的描述
        /// </summary>
        public const string TolPositiveDesc = "TolPositiveDesc";
        /// <summary>
        /// 下公差的描述
        /// </summary>
        public const string TolNegativeDesc = "TolNegativeDesc";

        /// <summary>
        /// 补偿设置
        /// </summary>
        public const string CompensationSetting = "CompensationSetting";
        /// <summary>
        /// 是否启用补偿
        /// </summary>
        public const string EnableCompensation = "EnableCompensation";
        /// <summary>
        /// 是否启用补偿的描述
        /// </summary>
        public const string EnableCompensationDesc = "EnableCompensationDesc";
        /// <summary>
        /// 补偿值
        /// </summary>
        public const string CompensationValue = "CompensationValue";
        /// <summary>
        /// 补偿值描述
        /// </summary>
        public const string CompensationValueDesc = "CompensationValueDesc";

        /// <summary>
        /// 结果源
        /// </summary>
        public const string DataSourceSetting = "DataSourceSetting";
        /// <summary>
        /// 输出下标
        /// </summary>
        public const string DataOutputIndex = "DataOutputIndex";
        /// <summary>
        /// 输出下标描述
        /// </summary>
        public const string DataOutputIndexDesc = "DataOutputIndexDesc";

        /// <summary>
        /// 规格设置
        /// </summary>
        public const string SpecSetting = "SpecSetting";
        /// <summary>
        /// 规格选择器
        /// </summary>
        public const string SpecSelector = "SpecSelector";

        /// <summary>
        /// 显示设置
        /// </summary>
        public const string DisplaySetting = "DisplaySetting";
        /// <summary>
        /// OK时显示规格
        /// </summary>
        public const string ShowSpecWhenOK = "ShowSpecWhenOK";
        /// <summary>
        /// NG时显示规格
        /// </summary>
        public const string ShowSpecWhenNG = "ShowSpecWhenNG";

        /// <summary>
        /// 输出设置
        /// </summary>
        public const string OutputSetting = "OutputSetting";
        /// <summary>
        /// 规格输出到文件
        /// </summary>
        public const string SpecOutputToFile = "SpecOutputToFile";
        /// <summary>
        /// 规格输出到文件
        /// </summary>
        public const string SpecOutputToFileDesc = "SpecOutputToFileDesc";

        /// <summary>
        /// 驱动类型
        /// </summary>
        public const string DriverType = "DriverType";

        /// <summary>
        /// 相机
        /// </summary>
        public const string CameraSetting = "CameraSetting";
        /// <summary>
        /// 相机的序列号
        /// </summary>
        public const string SerialNum = "SerialNum";
        /// <summary>
        /// 相机IP
        /// </summary>
        public const string CameraIP = "CameraIP";

        /// <summary>
        /// 获图设置
        /// </summary>
        public const string AcquisitionSetting = "AcquisitionSetting";
        /// <summary>
        /// 获取图片超时
        /// </summary>
        public const string GrapImageTimeout = "GrapImageTimeout";
        /// <summary>
        /// 获取图片超时描述
        /// </summary>
        public const string GrapImageTimeoutDesc = "GrapImageTimeoutDesc";
        /// <summary>
        /// 是否主动请求
        /// </summary>
        public const string AcquisitionMode = "AcquisitionMode";
        /// <summary>
        /// 是否主动请求描述
        /// </summary>
        public const string AcquisitionModeDesc = "AcquisitionModeDesc";
        /// <summary>
        /// 主动请求图片
        /// </summary>
        public const string Acqusition_ActiveMode = "Acqusition_ActiveMode";
        /// <summary>
        /// 被动接收图片
        /// </summary>
        public const string Acqusition_PassiveMode = "Acqusition_PassiveMode";
        /// <summary>
        /// 存图设置
        /// </summary>
        public const string SaveOption = "SaveOption";
        /// <summary>
        /// 存图文件夹
        /// </summary>
        public const string ImageFolder = "ImageFolder";
        /// <summary>
        /// 存图保留期
        /// </summary>
        public const string ImageKeepDays = "ImageKeepDays";
        /// <summary>
        /// 存图选项
        /// </summary>
        public const string DefaultImageSaveOption = "DefaultImageSaveOption";
        /// <summary>
        /// 存图选项描述
        /// </summary>
        public const string DefaultImageSaveOptionDesc = "DefaultImageSaveOptionDesc";
        /// <summary>
        /// 拍照设置
        /// </summary>
        public const string SnapshotSetting = "SnapshotSetting";
        /// <summary>
        /// 默认曝光
        /// </summary>
        public const string DefaultExposure = "DefaultExposure";
        /// <summary>
        /// 默认曝光
        /// </summary>
        public const string DefaultExposureDesc = "DefaultExposureDesc";
        /// <summary>
        /// 曝光
        /// </summary>
        public const string Exposure = "Exposure";
        /// <summary>
        /// 增益
        /// </summary>
        public const string Gain = "Gain";
        /// <summary>
        /// 拍照前的曝光时间
        /// </summary>
        public const string ExposureWaitTime = "ExposureWaitTime";
        /// <summary>
        /// 拍照前的曝光时间描述
        /// </summary>
        public const string ExposureWaitTimeDesc = "ExposureWaitTimeDesc";
        /// <summary>
        /// 拍照后曝光时间
        /// </summary>
        public const string ExposureAfterSnap = "ExposureAfterSnap";
        /// <summary>
        /// 拍照后曝光时间描述
        /// </summary>
        public const string ExposureAfterSnapDesc = "ExposureAfterSnapDesc";

        /// <summary>
        /// 算法配置
        /// </summary>
        public const string AlgorithemSetting = "AlgorithemSetting";
        /// <summary>
        /// 算法地址
        /// </summary>
        public const string AlgorithemPath = "AlgorithemPath";
        /// <summary>
        /// 结果图存图选项
        /// </summary>
        public const string ImageSaveOption = "ImageSaveOption";
        /// <summary>
        /// 结果图存图选项描述
        /// </summary>
        public const string ImageSaveOptionDesc = "ImageSaveOptionDesc";

        /// <summary>
        /// 报警配置
        /// </summary>
        public const string WarningSetting = "WarningSetting";
        /// <summary>
        /// 报警列表
        /// </summary>
        public const string WarningList = "WarningList";

        /// <summary>
        /// 监测
        /// </summary>
        public const string MonitorSetting = "MonitorSettting";
        /// <summary>
        /// 是否启用监控
        /// </summary>
        public const string EnableMonitor = "EnableMonitor";

        /// <summary>
        /// 监控间隔
        /// </summary>
        public const string MonitorInterval = "MonitorInterval";
        /// <summary>
        /// 监控间隔描述
        /// </summary>
        public const string MonitorIntervalDesc = "MonitorIntervalDesc";

        /// <summary>
        /// 监控超时
        /// </summary>
        public const string MonitorTimeout = "MonitorTimeout";
        /// <summary>
        /// 监控超时描述
        /// </summary>
        public const string MonitorTimeoutDesc = "MonitorTimeoutDesc";

        /// <summary>
        /// 监控地址
        /// </summary>
        public const string MonitorAddress = "MonitorAddress";
        /// <summary>
        /// 监控类型
        /// </summary>
        public const string RegisterCode = "RegisterCode";
        /// <summary>
        /// 监控类型描述
        /// </summary>
        public const string RegisterCodeDesc = "RegisterCodeDesc";

        /// <summary>
        /// 监控起始地址
        /// </summary>
        public const string MonitorStartAddress = "MonitorStartAddress";
        /// <summary>
        /// 监控起始地址描述
        /// </summary>
        public const string MonitorStartAddressDesc = "MonitorStartAddressDesc";
        /// <summary>
        /// 监控长度
        /// </summary>
        public const string MonitorLength = "MonitorLength";
        /// <summary>
        /// 监控长度
        /// </summary>
        public const string MonitorLengthDesc = "MonitorLengthDesc";

        /// <summary>
        /// 运动设置
        /// </summary>
        public const string MotionSetting = "MotionSetting";
        /// <summary>
        /// 轴集合
        /// </summary>
        public const string MotionAxisCollection = "MotionAxisCollection";
        /// <summary>
        /// 轴集合描述
        /// </summary>
        public const string MotionAxisCollectionDesc = "MotionAxisCollectionDesc";

        /// <summary>
        /// 数据位数
        /// </summary>
        public const string EncodingOption = "EncodingOption";
        /// <summary>
        /// 数据位数
        /// </summary>
        public const string EncodingHigh2Low = "EncodingHigh2Low";
        /// <summary>
        /// 数据位数描述
        /// </summary>
        public const string EncodingHigh2LowDesc = "EncodingHigh2LowDesc";

        /// <summary>
        /// 调用配置
        /// </summary>
        public const string InvokeSetting = "InvokeSetting";

        /// <summary>
        /// 调用设备
        /// </summary>
        public const string InvokeDevice = "InvokeDevice";

        /// <summary>
        /// 调用方法代码
        /// </summary>
        public const string InvokeMethodCode = "InvokeMethodCode";

        /// <summary>
        /// 调用方法的定义说明
        /// </summary>
        public const string InvokeMethodDesc = "InvokeMethodDesc";

        /// <summary>
        /// 来源设备
        /// </summary>
        public const string InvokeOperationConfig = "InvokeOperationConfig";

        /// <summary>
        /// 监控名称
        /// </summary>
        public const string MonitorName = "MonitorName";
        /// <summary>
        /// 监控名称描述
        /// </summary>
        public const string MonitorNameDesc = "MonitorNameDesc";
        /// <summary>
        /// 触发配置
        /// </summary>
        public const string TriggerSetting = "TriggerSetting";
        /// <summary>
        /// 是否直接触发
        /// </summary>
        public const string TriggerInOrigin = "TriggeInOrigin";
        /// <summary>
        /// 是否直接触发描述
        /// </summary>
        public const string TriggerInOriginDesc = "TriggeInOriginDesc";
        /// <summary>
        /// 触发值下标
        /// </summary>
        public const string TriggerIndex = "TriggerIndex";
        /// <summary>
        /// 触发值下标描述
        /// </summary>
        public const string TriggerIndexDesc = "TriggerIndexDesc";
        /// <summary>
        /// 触发值
        /// </summary>
        public const string TriggerValues = "TriggerValues";
        /// <summary>
        /// 触发值描述
        /// </summary>
        public const string TriggerValuesDesc = "TriggerValuesDesc";
        /// <summary>
        /// 工件图片下标
        /// </summary>
        public const string InputDataIndex = "InputDataIndex";
        /// <summary>
        /// 工件图片下标描述
        /// </summary>
        public const string InputDataIndexDesc = "InputDataIndexDesc";
        /// <summary>
        /// 回复数据地址
        /// </summary>
        public const string ReplyDataAddress = "ReplyDataAddress";
        /// <summary>
        /// 回复数据地址描述
        /// </summary>
        public const string ReplyDataAddressDesc = "ReplyDataAddressDesc";
        /// <summary>
        /// 通知地址
        /// </summary>
        public const string NoticeAddress = "NoticeAddress";
        /// <summary>
        /// 通知地址描述
        /// </summary>
        public const string NoticeAddressDesc = "NoticeAddressDesc";
        /// <summary>
        /// 监控IO类型
        /// </summary>
        public const string MonitorIOType = "MonitorIOType";
        /// <summary>
        /// 监控IO类型描述
        /// </summary>
        public const string MonitorIOTypeDesc = "MonitorIOTypeDesc";
        /// <summary>
        /// 回复规则配置
        /// </summary>
        public const string ReplyModelSetting = "ReplyModelSetting";
        /// <summary>
        /// 回复规则集合
        /// </summary>
        public const string ReplyModelSetList = "ReplyModelSetList";
        /// <summary>
        /// 回复规则集合描述
        /// </summary>
        public const string ReplyModelSetListDesc = "ReplyModelSetListDesc";
        /// <summary>
        /// 触发语句
        /// </summary>
        public const string TriggerStr = "TriggerStr";
        /// <summary>
        /// 触发语句描述
        /// </summary>
        public const string TriggerStrDesc = "TriggerStrDesc";

        /// <summary>
        /// 是否正则匹配
        /// </summary>
        public const string IsRegularMode = "IsRegularMode";
        /// <summary>
        /// 是否正则匹配描述
        /// </summary>
        public const string IsRegularModeDesc = "IsRegularModeDesc";

        /// <summary>
        /// 返回值设置
        /// </summary>
        public const string ReturnValueSetting = "ReturnValueSetting";
        /// <summary>
        /// 返回值
        /// </summary>
        public const string ReturnValue = "ReturnValue";
        /// <summary>
        /// 返回值描述
        /// </summary>
        public const string ReturnValueDesc = "ReturnValueDesc";
        /// <summary>
        /// 回复模式细节
        /// </summary>
        public const string ReplyModelDetails = "ReplyModelDetails";
        /// <summary>
        /// 回复模式细节描述
        /// </summary>
        public const string ReplyModelDetailsDesc = "ReplyModelDetailsDesc";
        /// <summary>
        /// 回复地址
        /// </summary>
        public const string ReplyAddress = "ReplyAddress";
        /// <summary>
        /// 回复值
        /// </summary>
        public const string ReplyValue = "ReplyValue";
        /// <summary>
        /// 回复值描述
        /// </summary>
        public const string ReplyValueDesc = "ReplyValueDesc";
        /// <summary>
        /// 回复延时时间
        /// </summary>
        public const string ReplyElaspedTime = "ReplyElaspedTime";
        /// <summary>
        /// 回复延时时间描述
        /// </summary>
        public const string ReplyElaspedTimeDesc = "ReplyElaspedTimeDesc";

        /// <summary>
        /// 检测设置
        /// </summary>
        public const string DetectSetting = "DetectSetting";
        /// <summary>
        /// 检测配置
        /// </summary>
        public const string DetectionConfigs = "DetectionConfigs";
        /// <summary>
        /// 检测配置描述
        /// </summary>
        public const string DetectionConfigsDesc = "DetectionConfigsDesc";
        /// <summary>
        /// 选择的GPU
        /// </summary>
        public const string GPUNum = "GPUNum";
        /// <summary>
        /// 超时设置
        /// </summary>
        public const string TimeoutSetting = "TimeoutSetting";
        /// <summary>
        /// 检测超时
        /// </summary>
        public const string DetectionTimeout = "DetectionTimeout";
        /// <summary>
        /// 检测超时描述
        /// </summary>
        public const string DetectionTimeoutDesc = "DetectionTimeoutDesc";
        /// <summary>
        /// 图片保存文件夹
        /// </summary>
        public const string ImageSaveFolder = "ImageSaveFolder";
        /// <summary>
        /// 图片保存文件夹描述
        /// </summary>
        public const string ImageSaveFolderDesc = "ImageSaveFolderDesc";
        /// <summary>
        /// 图片保存选项
        /// </summary>
        public const string ImageExportSetting = "ImageExportSetting";
        /// <summary>
        /// 图片保存选项
        /// </summary>
        public const string ImageExportOptions = "ImageExportOptions";
        /// <summary>
        /// 图片保存选项描述
        /// </summary>
        public const string ImageExportOptionsDesc = "ImageExportOptionsDesc";
        /// <summary>
        /// 检测界面显示选择
        /// </summary>
        public const string DetectionDisplay = "DetectionDisplay";
        /// <summary>
        /// 检测界面显示选择描述
        /// </summary>
        public const string DetectionDisplayDesc = "DetectionDisplayDesc";
        /// <summary>
        /// 检测规格显示选择
        /// </summary>
        public const string DetectionSpecDisplay = "DetectionSpecDisplay";
        /// <summary>
        /// 检测规格显示选择描述
        /// </summary>
        public const string DetectionSpecDisplayDesc = "DetectionSpecDisplayDesc";
        /// <summary>
        /// 刷新间隔
        /// </summary>
        public const string DisplayRefreshInterval = "DisplayRefreshInterval";
        /// <summary>
        /// 刷新间隔描述
        /// </summary>
        public const string DisplayRefreshIntervalDesc = "DisplayRefreshIntervalDesc";

        /// <summary>
        /// 工具池设置
        /// </summary>
        public const string ToolPoolSetting = "ToolPoolSetting";
        /// <summary>
        /// 神经网络工具
        /// </summary>
        public const string NetToolPoolSetting = "NetToolPoolSetting";
        /// <summary>
        /// 神经网络工具配置描述
        /// </summary>
        public const string NetToolPoolSettingDesc = "NetToolPoolSettingDesc";
        /// <summary>
        /// 神经网络工具池集合
        /// </summary>
        public const string NetToolPoolSettingCollection = "NetToolPoolSettingCollection";
        /// <summary>
        /// 神经网络工具池集合描述
        /// </summary>
        public const string NetToolPoolSettingCollectionDesc = "NetToolPoolSettingCollectionDesc";
        /// <summary>
        /// GPU设置
        /// </summary>
        public const string GPUSetting = "GPUSetting";
        /// <summary>
        /// GPU
        /// </summary>
        public const string GPUIndex = "GPUIndex";
        /// <summary>
        /// GPU描述
        /// </summary>
        public const string GPUIndexDesc = "GPUIndexDesc";
        /// <summary>
        /// 选择的神经网络的配置
        /// </summary>
        public const string NetSetting = "NetSetting";
        /// <summary>
        /// 神经网络代号
        /// </summary>
        public const string NetName = "NetName";
        /// <summary>
        /// 神经网络代号描述
        /// </summary>
        public const string NetNameDesc = "NetNameDecs";
        /// <summary>
        /// Halcon工具池设置
        /// </summary>
        public const string HalconToolPoolSetting = "HalconToolPoolSetting";
        /// <summary>
        /// Halcon工具池设置描述
        /// </summary>
        public const string HalconToolPoolSettingDesc = "HalconToolPoolSettingDesc";

        /// <summary>
        /// 缺陷配置
        /// </summary>
        public const string DefectSetting = "DefectSetting";
        /// <summary>
        /// 缺陷过滤支持
        /// </summary>
        public const string DefectFilter = "DefectFilter";
        /// <summary>
        /// 缺陷过滤支持描述
        /// </summary>
        public const string DefectFilterDesc = "DefectFilterDesc";
        /// <summary>
        /// 缺陷分类开关集合
        /// </summary>
        public const string DefectSwitchCollection = "DefectSwitchCollection";
        /// <summary>
        /// 缺陷分类开关集合描述
        /// </summary>
        public const string DefectSwitchCollectionDesc = "DefectSwitchCollectionDesc";
        /// <summary>
        /// 缺陷结果判决选择
        /// </summary>
        public const string DefectDefinitions = "DefectDefinitions";
        /// <summary>
        /// 缺陷结果判决选择描述
        /// </summary>
        public const string DefectDefinitionsDesc = "DefectDefinitionsDesc";

        /// <summary>
        /// 检测名称
        /// </summary>
        public const string DetectionName = "DetectionName";

        /// <summary>
        /// 检测名称
        /// </summary>
        public const string DetectionNameDesc = "DetectionNameDesc";
        /// <summary>
        /// 执行的优先级
        /// </summary>
        public const string DetectLevel = "DetectLevel";
        /// <summary>
        /// 神经网络配置
        /// </summary>
        public const string DetectNetSetting = "DetectNetSetting";
        /// <summary>
        /// 神经网络配置工具
        /// </summary>
        public const string DetectNetExecuteSettings = "DetectNetExecuteSettings";
        /// <summary>
        /// 神经网络配置工具
        /// </summary>
        public const string DetectNetExecuteSettingsDesc = "DetectNetExecuteSettingsDesc";
        /// <summary>
        /// 前处理设置
        /// </summary>
        public const string DetectPreTreatSetting = "DetectPreTreatSetting";
        /// <summary>
        /// 前处理算法
        /// </summary>
        public const string DetectPreTreatAlgorithem = "DetectPreTreatAlgorithem";
        /// <summary>
        /// 前处理算法描述
        /// </summary>
        public const string DetectPreTreatAlgorithemDesc = "DetectPreTreatAlgorithemDesc";
        /// <summary>
        /// 缺陷过滤设置
        /// </summary>
        public const string DetectDefectFilterSetting = "DetectDefectFilterSetting";
        /// <summary>
        /// 缺陷分类过滤
        /// </summary>
        public const string DetectDefectFilter = "DetectDefectFilter";
        /// <summary>
        /// 缺陷分类过滤描述
        /// </summary>
        public const string DetectDefectFilterDesc = "DetectDefectFilterDesc";
        /// <summary>
        /// 神经网络结果后处理设置
        /// </summary>
        public const string DetectAfterTreatSetting = "DetectAfterTreatSetting";
        /// <summary>
        /// 神经网络结果后处理算法
        /// </summary>
        public const string DetectAfterTreatAlgorithem = "DetectAfterTreatAlgorithem";
        /// <summary>
        /// 神经网络结果后处理算法描述
        /// </summary>
        public const string DetectAfterTreatAlgorithemDesc = "DetectAfterTreatAlgorithemDesc";

        /// <summary>
        /// 关联的相机
        /// </summary>
        public const string RelatedCameraSetting = "RelatedCameraSetting";
        /// <summary>
        /// 关联的相机
        /// </summary>
        public const string RelatedCamera = "RelatedCamera";
        /// <summary>
        /// 关联的相机
        /// </summary>
        public const string RelatedCameraDesc = "RelatedCameraDesc";

        /// <summary>
        /// 不继承任何点
        /// </summary>
        public const string NoneInherite = "NoneInherite";
        /// <summary>
        /// 只继承点位信息
        /// </summary>
        public const string InheritePoints = "InheritePoints";
        /// <summary>
        /// 只继承名称
        /// </summary>
        public const string InheriteName = "InheriteName";
        /// <summary>
        /// 所有继承
        /// </summary>
        public const string InheriteAll = "InheriteAll";

        /// <summary>
        /// Uninit
        /// </summary>
        public const string DSUninit = "DSUninit";
        /// <summary>
        /// Init
        /// </summary>
        public const string DSInit = "DSInit";
        /// <summary>
        /// Open
        /// </summary>
        public const string DSOpen = "DSOpen";
        /// <summary>
        /// Close
        /// </summary>
        public const string DSClose = "DSClose";
        /// <summary>
        /// Pausing
        /// </summary>
        public const string DSPause = "DSPause";
        /// <summary>
        /// Error
        /// </summary>
        public const string DSExcept = "DSExcept";

        /// <summary>
        ///输入设置
        /// </summary>
        public const string InputSetting = "InputSetting";
        /// <summary>
        ///输入参数
        /// </summary>
        public const string InputParas = "InputParas";
        /// <summary>
        ///输入参数
        /// </summary>
        public const string InputParasDesc = "InputParasDesc";
        /// <summary>
        /// 异常处理设置
        /// </summary>
        public const string ExceptionSetting = "ExceptionSetting";
        /// <summary>
        /// 发送给设方的异常Data
        /// </summary>
        public const string ExceptionValue = "ExceptionValue";
        /// <summary>
        /// 发送给设方的异常描述
        /// </summary>
        public const string ExceptionValueDesc = "ExceptionValueDesc";
        /// <summary>
        /// 重试次数
        /// </summary>
        public const string RetryTimes = "RetryTimes";
        /// <summary>
        /// 重试次数描述
        /// </summary>
        public const string RetryTimesDesc = "RetryTimesDesc";
        /// <summary>
        /// 延迟设置
        /// </summary>
        public const string DelaySetting = "DelaySetting";
        /// <summary>
        /// 执行前的延时
        /// </summary>
        public const string DelayBefore = "DelayBefore";
        /// <summary>
        /// 执行前的延时描述
        /// </summary>
        public const string DelayBeforeDesc = "DelayBeforeDesc";
        /// <summary>
        /// 执行后的延时
        /// </summary>
        public const string DelayAfter = "DelayAfter";
        /// <summary>
        /// 执行后的延时描述
        /// </summary>
        public const string DelayAfterDesc = "DelayAfterDesc";

        /// <summary>
        ///触发数据
        /// </summary>
        public const string TriggerData = "TriggerData";
        /// <summary>
        ///触发的值
        /// </summary>
        public const string TriggerValue = "TriggerValue";
        /// <summary>
        ///触发的值描述
        /// </summary>
        public const string TriggerValueDesc = "TriggerValueDesc";
        /// <summary>
        ///触发的字面值
        /// </summary>
        public const string TriggerText = "TriggerText";
        /// <summary>
        ///触发的字面值的描述
        /// </summary>
        public const string TriggerTextDesc = "TriggerTextDesc";

        /// <summary>
        /// 设备Id
        /// </summary>
        public const string DeviceIdDesc = "DeviceIdDesc";

        /// <summary>
        /// 设备名称
        /// </summary>
        public const string DeviceName = "DeviceName";
        /// <summary>
        /// 设备名称的表述
        /// </summary>
        public const string DeviceNameDesc = "DeviceNameDesc";

        /// <summary>
        /// 启用状态
        /// </summary>
        public const string IsEnabled = "IsEnabled";
        /// <summary>
        /// 启用状态的描述
        /// </summary>
        public const string IsEnabledDesc = "IsEnabledDesc";

        /// <summary>
        /// 驱动配置
        /// </summary>
        public const string DriverTypeSetting = "DriverTypeSetting";
        /// <summary>
        /// 驱动类型的描述
        /// </summary>
        public const string DriverTypeDesc = "DriverTypeDesc";
        #endregion
    }
}
