/*
 * An attached property that, when set to true, builds a view model type name from the view's class
 * name and the namespace of BaseViewModel, looks that type up in the view's assembly, and resolves
 * it from AppContainer as the BindingContext. Nothing happens until the property is set.
 */
namespace Presentaion.MAUI.Behaviors;

/// <summary>
/// AutoWireViewModel="True" on a view sets its BindingContext to its view model (XView ->
/// XViewModel in Presentaion.MAUI.ViewModels), resolved from AppContainer.
/// </summary>
public static class ViewModelLocator
{
    public static readonly BindableProperty AutoWireViewModelProperty =
        BindableProperty.CreateAttached("AutoWireViewModel", typeof(bool), typeof(ViewModelLocator), false, propertyChanged: OnAutoWireViewModelChanged);

    public static bool GetAutoWireViewModel(BindableObject bindable) => (bool)bindable.GetValue(AutoWireViewModelProperty);

    public static void SetAutoWireViewModel(BindableObject bindable, bool value) => bindable.SetValue(AutoWireViewModelProperty, value);

    private static void OnAutoWireViewModelChanged(BindableObject bindable, object oldValue, object newValue)
    {
        // Setting false, or clearing the property, leaves the current BindingContext as it is.
        if (newValue is not true) return;
        var viewType = bindable.GetType();
        var viewModelName = $"{typeof(ViewModels.BaseViewModel).Namespace}.{viewType.Name}Model";
        // The name is the view's class name plus "Model", so LoginView looks for LoginViewModel; a
        // view with no such type throws instead of binding to nothing.
        var viewModelType = viewType.Assembly.GetType(viewModelName) ?? throw new InvalidOperationException($"No view model {viewModelName}");
        bindable.BindingContext = AppContainer.Resolve(viewModelType);
    }
}
