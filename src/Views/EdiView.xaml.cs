/*
 * Keeps an EdiViewModel running only while the view is visible. Changes of data context,
 * visibility or enabled state all call UpdateWindowStatus, which resumes the view model when the
 * view is visible and pauses it otherwise.
 */
using System.Windows;
using System.Windows.Controls;
using Tobii.EyeX.Interaction.Tray.ViewModels;

namespace Tobii.EyeX.Interaction.Tray.Views
{
	/// <summary>
	/// Interaction logic for EdiView.xaml
	/// </summary>
	public partial class EdiView
	{
	    private EdiViewModel _viewModel;

		public EdiView()
		{
			InitializeComponent();
			IsVisibleChanged += OnIsVisibleChanged;
            IsEnabledChanged += OnIsEnabledChanged;
			DataContextChanged += OnLoaded;
		}

		private void OnLoaded(object sender, DependencyPropertyChangedEventArgs e)
		{
			// A data context of another type is ignored and the previous view model is kept. A
			// null context sets the field to null, after which updates do nothing.
			if (DataContext != null && !(DataContext is EdiViewModel))
				return;

			_viewModel = (EdiViewModel)DataContext;
	        UpdateWindowStatus();
		}

        private void OnIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            // IsEnabled itself is not read; a change of it only re-applies the state that follows
            // from visibility.
            UpdateWindowStatus();
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
	        UpdateWindowStatus();
        }

		private void UpdateWindowStatus()
		{
	        if (_viewModel == null)
	            return;

			if (IsVisible)
		        _viewModel.Resume();
	        else
		        _viewModel.Pause();
		}
	}
}
