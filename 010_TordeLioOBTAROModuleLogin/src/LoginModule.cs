/*
 * Registers the login module's views with Prism's content region and with the Unity container. It
 * chooses between the plain login view and the browser-based ADFS view from an app setting and
 * from network availability. RegisterTypes and InitializeModule each read IsADFSModeLogin again,
 * so a change in network state between the two calls could register one login view type and show
 * the other.
 */
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Unity;
using Unity.Lifetime;
using Unity.Injection;
using TordeLio.OBTARO.Infrastructure;
using TordeLio.OBTAROModule.Login.Views;
using TordeLio.OBTAROModule.Login.ViewModels;

namespace TordeLio.OBTAROModule.Login
{
    [Module(ModuleName = "ModuleLogin")]
    public class LoginModule : ModuleBase
    {
        /// <summary>
        /// True only when the "ADFSLogin" setting parses as true and a network is active. A missing
        /// or unparsable setting makes bool.Parse throw, and the catch turns that into false, so
        /// plain login is the fallback.
        /// </summary>
        private bool IsADFSModeLogin
        {
            get
            {
                try
                {
                    return bool.Parse(System.Configuration.ConfigurationManager.AppSettings["ADFSLogin"]) && CheckInternetAccess.IsAvailableNetworkActive();
                }
                catch (System.Exception)
                {
                    return false;
                }
            }
        }

        public LoginModule(IUnityContainer container, IRegionManager regionManager)
          : base(container, regionManager)
        {
        }

        protected override void InitializeModule()
        {
            if (!this.IsADFSModeLogin)
                this.RegionManager.RegisterViewWithRegion(RegionNames.ContentRegion, typeof(LoginView));
            else
                this.RegionManager.RegisterViewWithRegion(RegionNames.ContentRegion, typeof(ADFSLoginView));
            // The forgot-password and reset-password views join the region in both login modes.
            this.RegionManager.RegisterViewWithRegion(RegionNames.ContentRegion, typeof(ForgotPasswordView));
            this.RegionManager.RegisterViewWithRegion(RegionNames.ContentRegion, typeof(ResetPasswordView));
        }

        protected override void RegisterTypes()
        {
            if (!this.IsADFSModeLogin)
                this.Container.RegisterType(typeof(LoginView));
            else
                this.Container.RegisterType(typeof(ADFSLoginView));
            // The container-controlled lifetime makes every view that asks for ILoginViewViewModel
            // get one shared instance, so the login, forgot-password and reset-password views see
            // the same state.
            this.Container.RegisterType<ILoginViewViewModel, LoginViewViewModel>(new ContainerControlledLifetimeManager(), new InjectionMember[0]);
            this.Container.RegisterTypeForNavigation<ForgotPasswordView>();
            this.Container.RegisterTypeForNavigation<ResetPasswordView>();
        }
    }
}
