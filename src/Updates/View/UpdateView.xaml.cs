/*
 * Code-behind for a XAML view; the constructor only loads its markup.
 */
using System.Windows;
using Tobii.EyeX.Common.WindowsRegistry;

namespace Tobii.EyeX.Interaction.Tray.Updates.View
{
	public partial class UpdateView
	{
		public UpdateView()
		{
			InitializeComponent();
		}
	}
}
