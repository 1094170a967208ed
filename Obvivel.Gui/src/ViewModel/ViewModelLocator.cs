/*
 * Sets up the MvvmLight SimpleIoc container as the common service locator, registers the services
 * against their interfaces and the view models by type, and exposes each view model as a property
 * for the views to bind to. The container builds constructor arguments from the registered
 * services; the two type-name view models instead come from keyed factories, because they also
 * need an element type the container cannot supply. The constructor must run before any property
 * is read.
 */
using BIMEdgeAppInsights;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using Obvivel.DataAccessLayer;
using Obvivel.Gui.Models;
using Obvivel.Gui.Services;
using RevitPlugin.Services.Communications;
using RevitPlugin.Services.Communications.Implementation;

namespace Obvivel.Gui.ViewModel
{
    /// <summary>
    /// The application resource "Locator": registers the services and view models and hands the
    /// view models to the views. Every one is a single instance, built on first use.
    /// </summary>
    public class ViewModelLocator
    {
        /// <summary>
        /// Keys that tell apart the two instances of the same view model type.
        /// </summary>
        private const string WallKey = "Wall";
        private const string CeilingKey = "Ceiling";

        public ViewModelLocator()
        {
            // Makes ServiceLocator.Current resolve from SimpleIoc.Default, so the properties below
            // and the direct SimpleIoc calls share one container.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            // Registered with a factory, so the container calls the parameterless constructor
            // instead of resolving arguments.
            SimpleIoc.Default.Register<IRepository>(() => new Repository());
            SimpleIoc.Default.Register<IWallService, WallService>();
            SimpleIoc.Default.Register<IFilterService, FilterService>();
            SimpleIoc.Default.Register<IFolderService, FolderService>();
            SimpleIoc.Default.Register<IFieldService, FieldService>();
            SimpleIoc.Default.Register<IFileService, FileService>();
            SimpleIoc.Default.Register<ISettingsService, SettingsService>();
            SimpleIoc.Default.Register<IExcelService, ExcelService>();
            SimpleIoc.Default.Register<IArchicadService, ArchicadService>();
            // The adapter gets its response callback before it is handed out, so no user ever sees
            // it without one.
            SimpleIoc.Default.Register<IRevitAdapter>(() =>
            {
                var adapter = new RevitAdapter();
                adapter.SetResponseCallback(new RevitCallback());
                return adapter;
            });
            SimpleIoc.Default.Register<IMaterialsReplacementService, MaterialsReplacementService>();
            SimpleIoc.Default.Register<IAnalyticsService, AnalyticsService>();

            SimpleIoc.Default.Register<MainViewModel>();
            SimpleIoc.Default.Register<FoldersViewModel>();
            SimpleIoc.Default.Register<GeneralViewModel>();
            SimpleIoc.Default.Register<HelpViewModel>();
            SimpleIoc.Default.Register<FeedbackViewModel>();
            SimpleIoc.Default.Register<MaterialsReplacementViewModel>();
            SimpleIoc.Default.Register<OptionsViewModel>();
            // Keyed factories: the same type is registered twice, once per element type, and each
            // key yields its own instance.
            SimpleIoc.Default.Register(() => NewTypeNameViewModel(ElementType.Wall), WallKey);
            SimpleIoc.Default.Register(() => NewTypeNameViewModel(ElementType.Ceiling), CeilingKey);
        }

        /// <summary>
        /// Repeated reads return the instance the container built first for that type or key.
        /// </summary>
        public MainViewModel Main => ServiceLocator.Current.GetInstance<MainViewModel>();
        public FoldersViewModel Folders => ServiceLocator.Current.GetInstance<FoldersViewModel>();
        public GeneralViewModel General => ServiceLocator.Current.GetInstance<GeneralViewModel>();
        public HelpViewModel Help => ServiceLocator.Current.GetInstance<HelpViewModel>();
        public FeedbackViewModel Feedback => ServiceLocator.Current.GetInstance<FeedbackViewModel>();
        public MaterialsReplacementViewModel MaterialsReplacement => ServiceLocator.Current.GetInstance<MaterialsReplacementViewModel>();
        public OptionsViewModel Options => ServiceLocator.Current.GetInstance<OptionsViewModel>();
        public OptionTypeNameViewModel WallTypeName => ServiceLocator.Current.GetInstance<OptionTypeNameViewModel>(WallKey);
        public OptionTypeNameViewModel CeilingTypeName => ServiceLocator.Current.GetInstance<OptionTypeNameViewModel>(CeilingKey);

        private static OptionTypeNameViewModel NewTypeNameViewModel(ElementType type)
        {
            // Pulls its services from the same container as the registered view models.
            return new OptionTypeNameViewModel(type, SimpleIoc.Default.GetInstance<ISettingsService>(), SimpleIoc.Default.GetInstance<IFieldService>(), SimpleIoc.Default.GetInstance<IFileService>());
        }

        /// <summary>
        /// Called at exit: the view models that were built let go of their messages, and the main
        /// one reports the end of the session.
        /// </summary>
        public static void Cleanup()
        {
            // ContainsCreated keeps Cleanup from building a view model only to clean it up.
            if (SimpleIoc.Default.ContainsCreated<MainViewModel>())
                SimpleIoc.Default.GetInstance<MainViewModel>().Cleanup();
            if (SimpleIoc.Default.ContainsCreated<GeneralViewModel>())
                SimpleIoc.Default.GetInstance<GeneralViewModel>().Cleanup();
        }
    }
}
