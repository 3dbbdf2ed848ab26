/*
 * Holds one Autofac container for the app. RegisterDependencies builds it from the view models and
 * the navigation service, and both Resolve overloads read it afterwards, so RegisterDependencies
 * must run before either of them.
 */
using Autofac;
using Presentaion.MAUI.Services;
using Presentaion.MAUI.Services.Interfaces;
using Presentaion.MAUI.ViewModels;

namespace Presentaion.MAUI;

public static class AppContainer
{
    /// <summary>
    /// Stays null until RegisterDependencies runs; a second call replaces it with a newly built
    /// container.
    /// </summary>
    private static IContainer _container;

    public static void RegisterDependencies()
    {
        var cb = new ContainerBuilder();

        // RegisterType without a lifetime keeps Autofac's default, so each Resolve returns a new
        // instance.
        cb.RegisterType<LoginViewModel>();
        cb.RegisterType<MainViewModel>();
        cb.RegisterType<AcctViewModel>();
        cb.RegisterType<FileViewModel>();
        cb.RegisterType<FileItemViewModel>();
        cb.RegisterType<TicketEditViewModel>();
        cb.RegisterType<TicketInfoViewModel>();
        cb.RegisterType<TicketListViewModel>();
        cb.RegisterType<TrashViewModel>();
        cb.RegisterType<SettingViewModel>();
        cb.RegisterType<HelpViewModel>();
        cb.RegisterType<AppInfoViewModel>();
        cb.RegisterType<PrivacypolicyViewModel>();
        cb.RegisterType<ProgressViewModel>();

        cb.RegisterType<NavigationService>().As<INavigationService>();

        _container = cb.Build();
    }

    public static object Resolve(Type type)
    {
        return _container.Resolve(type);
    }

    public static T Resolve<T>()
    {
        return _container.Resolve<T>();
    }
}
