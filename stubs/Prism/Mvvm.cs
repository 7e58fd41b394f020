// Stand-in for the Prism library, written from the repo's callers: ViewModelLocator
// (Prism.Mvvm), creating the view model Views.XView -> ViewModels.XViewModel by the container.
using System.Windows;
using Prism.Ioc;

namespace Prism.Mvvm
{
    public static class ViewModelLocator
    {
        public static readonly DependencyProperty AutoWireViewModelProperty = DependencyProperty.RegisterAttached(
            "AutoWireViewModel", typeof(bool?), typeof(ViewModelLocator), new PropertyMetadata(null, OnAutoWireViewModelChanged));

        public static bool? GetAutoWireViewModel(DependencyObject element) => (bool?)element.GetValue(AutoWireViewModelProperty);

        public static void SetAutoWireViewModel(DependencyObject element, bool? value) => element.SetValue(AutoWireViewModelProperty, value);

        private static void OnAutoWireViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is true && d is FrameworkElement view) Wire(view);
        }

        internal static void Wire(FrameworkElement view)
        {
            var viewModel = CreateViewModel(view.GetType());
            if (viewModel != null) view.DataContext = viewModel;
        }

        /// <summary>The view model of the view by name, built by the container; null when there is none.</summary>
        internal static object? CreateViewModel(Type viewType)
        {
            var name = viewType.FullName!.Replace(".Views.", ".ViewModels.");
            var viewModelType = viewType.Assembly.GetType(name + (name.EndsWith("View") ? "Model" : "ViewModel"));
            return viewModelType == null ? null : ContainerLocator.Current?.Resolve(viewModelType);
        }
    }
}
