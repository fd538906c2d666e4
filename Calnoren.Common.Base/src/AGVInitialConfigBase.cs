namespace Calnoren.Common.Base
{
    /// <summary>
    /// AGV初始配置基类
    /// </summary>
    public class AGVInitialConfigBase : InitialConfigBase
    {
    }
}
