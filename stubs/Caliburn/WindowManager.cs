// Stand-in for Caliburn.Micro's WindowManager (platform part; not served, only
// Caliburn.Micro.Core is). Finds the view by the naming convention, takes it from IoC, binds it,
// applies the settings, ties the window to the screen's life cycle and shows it. WPF types stay
// inside method bodies, so the container can create it where PresentationFramework cannot load.
namespace Caliburn.Micro
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Data;

    public class WindowManager : IWindowManager
    {
        public void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            var view = GetView(rootModel);
            var window = view as Window ?? new Window { Content = view, SizeToContent = SizeToContent.WidthAndHeight };

            ViewModelBinder.Bind(rootModel, window, context);

            if (string.IsNullOrEmpty(window.Title) && rootModel is IHaveDisplayName && !BindingOperations.IsDataBound(window, Window.TitleProperty))
            {
                window.SetBinding(Window.TitleProperty, new Binding(nameof(IHaveDisplayName.DisplayName)) { Mode = BindingMode.OneWay });
            }

            if (settings != null)
            {
                foreach (var setting in settings)
                {
                    var property = window.GetType().GetProperty(setting.Key);
                    property?.SetValue(window, setting.Value, null);
                }
            }

            WindowConductor.Attach(rootModel, window);
            window.Show();
        }

        /// <summary>
        /// The view for a view model: a.b.ViewModels.XViewModel → a.b.Views.XView,
        /// a.b.ViewModel.XViewModel → a.b.View.XView, a.b.XViewModel → a.b.XView. The instance
        /// comes from IoC (views are container components with constructor parameters), else it
        /// is created with its parameterless constructor.
        /// </summary>
        private static object GetView(object rootModel)
        {
            var modelType = rootModel.GetType();
            var viewType = GetViewType(modelType)
                           ?? throw new InvalidOperationException("No view found for " + modelType.FullName + ".");
            return IoC.GetAllInstances(viewType).FirstOrDefault() ?? Activator.CreateInstance(viewType);
        }

        private static Type GetViewType(Type modelType)
        {
            var name = modelType.FullName;
            if (name == null || !name.EndsWith("ViewModel", StringComparison.Ordinal))
            {
                return null;
            }

            var viewName = name.Substring(0, name.Length - "Model".Length)
                .Replace(".ViewModels.", ".Views.")
                .Replace(".ViewModel.", ".View.");

            return modelType.Assembly.GetType(viewName)
                   ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(viewName)).FirstOrDefault(t => t != null);
        }
    }
}
