// Stand-in for Caliburn.Micro's ViewModelBinder and its x:Name conventions (platform part; not
// served, only Caliburn.Micro.Core is). Only the conventions this program's XAML relies on:
// - an element named like a parameterless public method of the view model calls it on Click
//   (any ButtonBase: Button, ToggleButton, CheckBox, RadioButton); a bool Can<Name> property
//   enables it, re-read when the property changes;
// - an element named like a property binds its default property: TextBox.Text (two-way, as
//   typed), TextBlock.Text, ToggleButton.IsChecked, ItemsControl.ItemsSource,
//   ContentControl.Content, and for other elements Visibility from a bool or Visibility;
// - A_B names bind the nested path A.B.
// Bindings are relative to the DataContext (the view model); an existing binding is kept.
namespace Caliburn.Micro
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.ExceptionServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;

    public static class ViewModelBinder
    {
        // Views whose conventions are applied; a view bound again only gets the new DataContext.
        private static readonly ConditionalWeakTable<object, object> BoundViews = new ConditionalWeakTable<object, object>();

        /// <summary>
        /// Sets view.DataContext to viewModel, applies the x:Name conventions (once per view) and
        /// attaches the view to an IViewAware view model under context.
        /// </summary>
        public static void Bind(object viewModel, DependencyObject view, object context)
        {
            if (view is FrameworkElement frameworkElement)
            {
                frameworkElement.DataContext = viewModel;

                if (!BoundViews.TryGetValue(view, out _))
                {
                    BoundViews.Add(view, viewModel);
                    ApplyConventions(viewModel.GetType(), frameworkElement);
                }
            }

            (viewModel as IViewAware)?.AttachView(view, context);
        }

        private static void ApplyConventions(Type modelType, FrameworkElement view)
        {
            foreach (var element in GetNamedElements(view))
            {
                var method = modelType.GetMethod(element.Name, BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    BindAction(modelType, element, method);
                }
                else
                {
                    BindProperty(modelType, element);
                }
            }
        }

        /// <summary>
        /// The named elements of the view's own content: the logical tree below the view, not
        /// entering nested user controls or windows.
        /// </summary>
        private static IEnumerable<FrameworkElement> GetNamedElements(FrameworkElement view)
        {
            var pending = new Stack<object>(LogicalTreeHelper.GetChildren(view).Cast<object>());
            while (pending.Count > 0)
            {
                if (!(pending.Pop() is FrameworkElement element))
                {
                    continue;
                }

                if (!string.IsNullOrEmpty(element.Name))
                {
                    yield return element;
                }

                if (element is UserControl || element is Window)
                {
                    continue;
                }

                foreach (var child in LogicalTreeHelper.GetChildren(element))
                {
                    pending.Push(child);
                }
            }
        }

        private static void BindAction(Type modelType, FrameworkElement element, MethodInfo method)
        {
            if (!(element is ButtonBase button))
            {
                return;
            }

            button.Click += (sender, e) =>
            {
                var target = button.DataContext;
                try
                {
                    target?.GetType().GetMethod(method.Name, BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null)?.Invoke(target, null);
                }
                catch (TargetInvocationException exception) when (exception.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(exception.InnerException).Throw();
                }
            };

            var guard = FindProperty(modelType, "Can" + method.Name);
            if (guard != null && guard.PropertyType == typeof(bool) && guard.CanRead)
            {
                SetBinding(element, UIElement.IsEnabledProperty, guard.Name, BindingMode.OneWay);
            }
        }

        private static void BindProperty(Type modelType, FrameworkElement element)
        {
            var path = element.Name.Replace('_', '.');
            var property = GetProperty(modelType, path);
            if (property == null)
            {
                return;
            }

            var mode = property.CanWrite ? BindingMode.TwoWay : BindingMode.OneWay;

            switch (element)
            {
                case TextBox textBox:
                    SetBinding(textBox, TextBox.TextProperty, path, mode, UpdateSourceTrigger.PropertyChanged);
                    break;
                case TextBlock textBlock:
                    SetBinding(textBlock, TextBlock.TextProperty, path, BindingMode.OneWay);
                    break;
                case ToggleButton toggleButton:
                    SetBinding(toggleButton, ToggleButton.IsCheckedProperty, path, mode);
                    break;
                case ItemsControl itemsControl:
                    SetBinding(itemsControl, ItemsControl.ItemsSourceProperty, path, BindingMode.OneWay);
                    break;
                case ContentControl contentControl:
                    SetBinding(contentControl, ContentControl.ContentProperty, path, BindingMode.OneWay);
                    break;
                default:
                    if (property.PropertyType == typeof(bool))
                    {
                        SetBinding(element, UIElement.VisibilityProperty, path, BindingMode.OneWay, converter: new BooleanToVisibilityConverter());
                    }
                    else if (property.PropertyType == typeof(Visibility))
                    {
                        SetBinding(element, UIElement.VisibilityProperty, path, BindingMode.OneWay);
                    }
                    break;
            }
        }

        /// <summary>
        /// The property at the end of a dotted path, followed through the declared property types.
        /// </summary>
        private static PropertyInfo GetProperty(Type type, string path)
        {
            PropertyInfo property = null;
            foreach (var part in path.Split('.'))
            {
                if (type == null)
                {
                    return null;
                }

                property = FindProperty(type, part);
                if (property == null)
                {
                    return null;
                }

                type = property.PropertyType;
            }

            return property;
        }

        /// <summary>
        /// The public instance property of that name, the most derived one where a derived type
        /// hides a base property.
        /// </summary>
        private static PropertyInfo FindProperty(Type type, string name)
        {
            for (; type != null; type = type.BaseType)
            {
                var property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (property != null)
                {
                    return property;
                }
            }

            return null;
        }

        private static void SetBinding(FrameworkElement element, DependencyProperty property, string path, BindingMode mode,
            UpdateSourceTrigger trigger = UpdateSourceTrigger.Default, IValueConverter converter = null)
        {
            if (BindingOperations.IsDataBound(element, property))
            {
                return;
            }

            element.SetBinding(property, new Binding(path) { Mode = mode, UpdateSourceTrigger = trigger, Converter = converter });
        }
    }
}
