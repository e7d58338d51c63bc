/*
 * Holds bindable data points for curves. CurvePoint pairs an integer point number with a DAC
 * percentage and a drawing brush, CurveXYpoint adds a further integer Num, and CurvePointDraw
 * pairs a time in milliseconds with a DAC percentage and a brush. Every setter stores the value
 * and raises PropertyChanged only when the value differs from the stored one, so a bound view
 * updates once per real change. The name strings passed to OnPropertyChanged must match the
 * property names exactly, or bindings miss the update.
 */
using System.ComponentModel;
using System.Windows.Media;

namespace SolteZo.ViewModel
{
    /// <summary>
    /// 曲线点对应的类
    /// </summary>
    public class CurvePoint : INotifyPropertyChanged
    {
        private int pointNum;
        private int dacPercent;
        private Brush color;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="point">点坐标</param>
        /// <param name="pp">dac百分比</param>
        public CurvePoint(int point, int pp)
        {
            // The brush is set on the field, so it starts black without raising Color. PointNum
            // and DacPercent go through their setters, but no handler can be attached yet, and a
            // value of 0 raises nothing anyway.
            color = Brushes.Black;
            PointNum = point;
            DacPercent = pp;

        }

        public int PointNum

        {
            get { return pointNum; }

            set
            {
                if(value != pointNum)
                {
                    pointNum = value;
                    OnPropertyChanged("PointNum");
                }
            }
        }

        /// <summary>
        /// 电流百分比数值
        /// </summary>
        public int DacPercent
        {
            get { return dacPercent; }

            set
            {
                if(value != dacPercent)
                {
                    dacPercent = value;
                    OnPropertyChanged("DacPercent");
                }
            }
        }

        public Brush Color
        {
            get { return color; }

            set
            {
                // Brushes are compared by reference, so assigning a different brush object of the
                // same colour still raises Color, while reassigning the same instance does not.
                if(value != color)
                {
                    color = value;
                    OnPropertyChanged("Color");
                }
            }
        }
       

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Protected so that CurveXYpoint can raise Num through it.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// 曲线X坐标的点
    /// </summary>
    public class CurveXYpoint : CurvePoint
    {
        private int num;
        public int Num
        {
            get { return num;}
            set
            {
                if(value != num)
                {
                    num = value;
                    OnPropertyChanged("Num");
                }
            }
        }


        /// <summary>
        /// The base constructor runs first, then Num goes through its setter; Num starts at 0, so
        /// constructing with num 0 raises nothing.
        /// </summary>
        public CurveXYpoint(int point, int pp,int num):base(point,pp)
        {
            Num = num;
        }
    }

    /// <summary>
    /// 渲染轨迹功率T坐标类
    /// </summary>
    public class CurvePointDraw : INotifyPropertyChanged
    {
        private double timeMs;
        private int dacPercent;
        private Brush color;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="point">点坐标</param>
        /// <param name="pp">dac百分比</param>
        public CurvePointDraw(double point, int pp)
        {
            // Unlike CurvePoint, no brush is assigned here, so Color stays null until it is set.
            TimeMs = point;
            DacPercent = pp;
        }
        public double TimeMs

        {
            get 
            {
                return timeMs; 
            }

            set
            {
                // Exact double comparison: a value differing only in its last bit still counts as
                // a change and raises TimeMs.
                if (value != timeMs)
                {
                    timeMs = value;
                    OnPropertyChanged("TimeMs");
                }
            }
        }

        /// <summary>
        /// 电流百分比数值
        /// </summary>
        public int DacPercent
        {
            get
            {
                return dacPercent;
            }

            set
            {
                if (value != dacPercent)
                {
                    dacPercent = value;
                    OnPropertyChanged("DacPercent");
                }
            }
        }

        public Brush Color
        {
            get
            {
                return color;
            }

            set
            {
                if (value != color)
                {
                    color = value;
                    OnPropertyChanged("Color");
                }
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
}
