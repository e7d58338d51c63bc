/*
 * Shows a window whose bindings read from the PromptViewModel passed to the constructor, which is
 * also kept in promptVm.
 */
using System.Windows;
using SolteZo.ViewModel;

namespace SolteZo.View
{
    /// <summary>
    /// PromptTip.xaml 的交互逻辑
    /// </summary>
    partial class PromptTip : Window
    {
        PromptViewModel promptVm;
        public PromptTip(PromptViewModel vm)
        {
            InitializeComponent();
            DataContext = promptVm = vm;
        }


     }
}
