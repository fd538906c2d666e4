namespace Sszn
{
    /// <summary>
    /// The values are explicit and have gaps. Each member must keep its number, because reordering
    /// or renumbering changes which item it names.
    /// </summary>
    enum SR7IF_SETTING_ITEM : int
    {
        /// <summary>
        /// 触发模式 int->SR7IF_TRIG_MODE
        /// </summary>
        TRIG_MODE = 1
        
        ,
        /// <summary>
        /// 采样频率 uint
        /// </summary>
        SAMPLED_CYCLE = 2,
        /// <summary>
        /// 分批处理的二值化 int -> SR7IF_TOGGLE
        /// </summary>
        BATCH_ON_OFF = 3,

        /// <summary>
        /// 编码器类型 int ->SR7IF_ENCODER_TYPE
        /// </summary>
        ENCODER_TYPE = 7,
        /// <summary>
        /// 摄像数量 byte
        /// </summary>
        REFINING_POINTS = 9,
        /// <summary>
        /// 批处理的图像数量 ushort
        /// </summary>
        BATCH_POINT = 10,

        /// <summary>
        /// 灵敏度 int->
        /// </summary>
        SENSITIVITY = 261,
        /// <summary>
        /// 曝光时间 uint(20us~999999999us)
        /// </summary>
        EXP_TIME = 262,
        LIGHT_CONTROL = 267,
        LIGHT_MAX = 268,
        LIGHT_MIN = 269,

        /// <summary>
        /// 峰值灵敏度 int -> SR7IF_PEAK_SENSITIVE
        /// </summary>
        PEAK_SENSITIVITY = 271,
        /// <summary>
        /// 峰值选择 int SR7IF_PEAK_SELECTION
        /// </summary>
        PEAK_SELECT = 273,
        /// <summary>
        /// The filter items and the X_PIXEL and X_PITCH items below carry no value-type note,
        /// unlike the items above.
        /// </summary>
        FILTER_X_MEDIAN = 522,
        FILTER_X_SMOOTH = 523,
        FILTER_Y_MEDIAN = 524,
        FILTER_Y_SMOOTH = 525,
        X_PIXEL = 12289,
        X_PITCH = 12290
    }
}
