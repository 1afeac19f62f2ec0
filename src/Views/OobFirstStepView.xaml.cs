/*
 * Code-behind for a first-step window whose text direction follows the current UI culture. The
 * window can be dragged with the left mouse button, and its EULA box can be filled from an RTF
 * file.
 */
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Tobii.EyeX.Interaction.Tray.Controls;
using Tobii.EyeX.Interaction.UI.Common.Utils;

namespace Tobii.EyeX.Interaction.Tray.Views
{
	/// <summary>
	/// Interaction logic for OobFirstStepView.xaml
	/// </summary>
	public partial class OobFirstStepView
	{
		public OobFirstStepView(ICultureHelper cultureHelper)
		{
			InitializeComponent();

            var culture = Thread.CurrentThread.CurrentUICulture.Name;
            FlowDirection = cultureHelper.GetTextFlowDirectionForCulture(culture);
		}

		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonDown(e);
			DragMove();
		}

		/// <summary>
		/// Replaces the whole document of EulaTextBox with the RTF content of eulaPath. The file is
		/// opened read-only and closed after loading, and a missing file throws from the FileStream
		/// constructor.
		/// </summary>
		public void LoadEula(string eulaPath)
		{
            TextRange textRange = new TextRange(EulaTextBox.Document.ContentStart, EulaTextBox.Document.ContentEnd);
            using (FileStream fileStream = new FileStream(eulaPath, FileMode.Open, FileAccess.Read))
            {
                textRange.Load(fileStream, DataFormats.Rtf);
            }
		}
	}
}
