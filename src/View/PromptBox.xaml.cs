/*
 * User control whose code-behind only loads its XAML layout in the constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace SolteZo.View
{
    /// <summary>
    /// PromptBox.xaml 的交互逻辑
    /// </summary>
    public partial class PromptBox : UserControl
    {
        public PromptBox()
        {
            InitializeComponent();
        }
    }
}
