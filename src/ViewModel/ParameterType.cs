/*
 * Enums for chart series kind, wave shape, vertical axis value, control role, and time units.
 */
namespace SolteZo.ViewModel
{
    /// <summary>
    /// 运行时参数直线的类型：时间、功率
    /// </summary>
    enum SeriesType
    {
        Time, Power
    }
    public enum WaveType
    {
        TRAPEZOID = 0,
        OTHER = 1
    }

    public enum VerticalValueStyle
    {
        Power = 0,
        Temperature = 1
    }

    public enum ControlStyle
    {
        Main = 0,
        Sub1 = 1,
        Sub2 = 2,
        Sub3 = 3
    }

    public enum PointUnit
    {
        /// <summary>
        /// PointUnit counts up from seconds (s = 0), while XTimeType counts up from microseconds
        /// (UsUnit = 0), so casting one to the other swaps s and us.
        /// </summary>
        s = 0, ms = 1, us = 2
    }

    public enum XTimeType
    {
        UsUnit = 0, MsUnit = 1, SUnit = 2
    }

    public enum WaveSelect
    {
        Curve = 0
    }
}
