/*
 * Code-behind for a WPF page whose constructor only loads its XAML-defined content through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using Newtonsoft.Json;

using melsaTor.BusylightManager;

namespace melsaTor.AssistantPages
{
    public partial class AssistantPage1 : Page
    {
        public AssistantPage1()
        {
            InitializeComponent();
        }
    }
}
