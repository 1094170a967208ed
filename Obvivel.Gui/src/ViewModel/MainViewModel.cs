/*
 * Drives the main window that lists wall and ceiling systems. It loads the type and lookup lists,
 * narrows the chosen type's walls with user filters, and sends the selected wall to drawing,
 * export and folder storage. Choosing a wall or ceiling type runs MainViewModel_PropertyChanged,
 * which resets every filter, loads that type's walls through the wall service and installs the
 * type's ActiveFilters as Filters, the flag dictionary that the filter handlers consult. Each
 * filter setter calls ApplyFilter, which reaches an Add method that attaches one
 * FilterEventHandler to DataSource and records it in a CanRemove flag; the matching Remove method
 * detaches the handler and clears the value. DataSource is the view's CollectionViewSource,
 * delivered by message, and it must arrive before any filter is touched; a wall shows when it is
 * still accepted after every attached handler has run. Folder trees, the solutions wizard and
 * analytics events are handled on the same instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using BIMEdgeAppInsights;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Obvivel.DataAccessLayer;
using Obvivel.Gui.Models;
using Obvivel.Gui.Models.Folders;
using Obvivel.Gui.Services;
using Obvivel.Gui.Utilities;
using Obvivel.Gui.Utilities.Messages;
using Obvivel.Gui.Views;

namespace Obvivel.Gui.ViewModel
{
    /// <summary>
    /// One instance holds all state for the window. ViewModelBase supplies RaisePropertyChanged,
    /// Set and Cleanup, and most public properties raise their own change so bound controls follow
    /// them. The lookup lists filled in Load are plain auto-properties that raise nothing, so they
    /// are set during construction, before any binding reads them.
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Source of wall and ceiling types, of the walls for a type's Mark, of walls by model
        /// name, and of each wall's element type. It is read in Load, in the type-change handler,
        /// in the solutions wizard and in the folder grids.
        /// </summary>
        private readonly IWallService _wallService;
        /// <summary>
        /// Built inside the constructor rather than injected. Load starts it, and Draw queues each
        /// wall's JSON through it.
        /// </summary>
        private readonly IArchicadCommunicationService _archicadCommunicationService;
        /// <summary>
        /// Supplies the lookup lists for the filter drop-downs. They are read once, in Load.
        /// </summary>
        private IFilterService _filterService;
        /// <summary>
        /// Owns folder storage. Most folder changes go through it and are followed by
        /// RefreshFolders, which rebuilds Folders from Globals.Folders.
        /// </summary>
        private IFolderService _folderService;
        /// <summary>
        /// Turns a wall into the JSON that both Draw and ExportFile pass along, together with the
        /// ceiling flag, an action code and CustomIndexNumber.
        /// </summary>
        private IArchicadService _archicadService;
        /// <summary>
        /// Read for the upgrade flag, the export-button flag, the help-on-startup flag, and the
        /// name fields chosen in GetWallNameFields.
        /// </summary>
        private ISettingsService _settingsService;

        /// <summary>
        /// Receives the Started, Draw, Save To Folder, Solutions Wizard and Quit events. Started
        /// and Quit are flushed at once.
        /// </summary>
        private IAnalyticsService _analyticsService;

        /// <summary>
        /// Backing store for Walls, replaced as a whole each time a type's walls finish loading.
        /// </summary>
        private IEnumerable<Wall> _walls;
        /// <summary>
        /// The row chosen in a grid. The draw, export and save commands are enabled only while it
        /// is non-null.
        /// </summary>
        private Wall _selectedWall;
        /// <summary>
        /// Folder whose contents the folder grids show. It stays Guid.Empty until a folder is
        /// chosen.
        /// </summary>
        private Guid _selectedFolder;
        /// <summary>
        /// Kept as typed text and parsed by FilterByMaxSystemTileWidth on every filter pass, not
        /// when it is set.
        /// </summary>
        private string _maxSystemTileWidth;
        /// <summary>
        /// Typed text, like the width. FilterByMaxTileLength parses it on each pass.
        /// </summary>
        private string _maxTileLength;
        /// <summary>
        /// Selected ceiling type. When the type-change handler runs for it, it sets
        /// SelectedWallType to null, so after that handler at most one of the two selections is
        /// non-null.
        /// </summary>
        private WallCeilingType _selectedCeilingType;
        /// <summary>
        /// Set as a pair with _isCeilingType by the type-change handler and by the two Update
        /// methods, so after any of them exactly one of the two is true.
        /// </summary>
        private bool _isWallType;
        /// <summary>
        /// Selected wall type. Choosing one nulls the ceiling selection in the same way.
        /// </summary>
        private WallCeilingType _selectedWallType;

        /// <summary>
        /// Written only through IsCeilingType, whose setter also raises IsAcousticTiles and
        /// IsCeilingOnly because both read this flag.
        /// </summary>
        private bool _isCeilingType;
        /// <summary>
        /// Cache for IsAcousticTiles. Only that getter writes it.
        /// </summary>
        private bool _isAcousticTiles;

        /// <summary>
        /// Rw radio for walls. The property setters keep it exclusive with _rwCtrWall.
        /// </summary>
        private bool _rwWall;
        private bool _rwCtrWall;
        /// <summary>
        /// Wall rating as typed. ValidateAcousticRating parses it with int.TryParse on each pass.
        /// </summary>
        private string _rwWallValue;
        /// <summary>
        /// The ceiling radios and value are kept apart from the wall ones, so the two sides hold
        /// separate entries.
        /// </summary>
        private bool _rwCeiling;
        private bool _rwCtrCeiling;
        private string _rwCeilingValue;

        /// <summary>
        /// Chosen pressure. Unlike the other list selections it has no placeholder entry, and
        /// RemoveWallCeilingPressureFilter puts the "0.25kPa" item back instead of null.
        /// </summary>
        private MasColFixItem _selectedWallCeilingPressure;
        /// <summary>
        /// Span typed by the user. When the pressure check compares ranges it must be integer text.
        /// </summary>
        private string _wallHeightCeilingSpan;
        /// <summary>
        /// The two spacing checkboxes are read together to pick one of four column sets in
        /// ValidateWallHeightSpanAndPressure.
        /// </summary>
        private bool _showMaxStudSpacingOnly;
        private bool _showMinStudSpacingOnly;
        /// <summary>
        /// The list selections share one rule. Each setter turns the NullMasColFixItem placeholder
        /// into null and detaches that list's filter, so the field holds either null or a real
        /// item.
        /// </summary>
        private MasColFixItem _selectedStudWidth;
        private MasColFixItem _selectedFramingConfiguration;
        private MasColFixItem _selectedMasonaryType;
        private MasColFixItem _selectedColumnType;
        private MasColFixItem _selectedFixingType;        
        private MasColFixItem _selectedFlooringType;

        /// <summary>
        /// Null means no fire rating. The setter never keeps the NullFireRating placeholder.
        /// </summary>
        private FireRating _selectedFireRatingLevel;

        /// <summary>
        /// Edge profile selection. FilterByEdgeProfile compares it ordinally with each wall's
        /// EdgeP.
        /// </summary>
        private MasColFixItem _selectedEdgeProfile;
        /// <summary>
        /// Three material slots, each paired with an include/exclude flag. Null or empty means the
        /// slot is unused.
        /// </summary>
        private string _selectedMaterialFilter1;
        private string _selectedMaterialFilter2;
        private string _selectedMaterialFilter3;
        /// <summary>
        /// Numeric entries kept as text and parsed by their handlers on each pass. While an entry
        /// is empty, its handler leaves every wall as it found it.
        /// </summary>
        private string _nrc;
        private string _cac;
        private string _lrRating;
        private string _recycledContent;

        /// <summary>
        /// Each _canRemove flag records that one handler is attached to DataSource. The Add methods
        /// set it on the first attach and the Remove methods clear it. The acoustic group and the
        /// pressure group each share several flags for one handler.
        /// </summary>
        private bool _canRemoveTestFilter;
        private bool _canRemoveFireResistanceLevelFilter;
        private bool _canRemoveRwWallFilter;
        private bool _canRemoveRwCtrWallFilter;
        private bool _canRemoveRwWallValueFilter;
        private bool _canRemoveRwCeilingFilter;
        private bool _canRemoveRwCtrCeilingFilter;
        private bool _canRemoveRwCeilingValueFilter;
        private bool _canRemoveMaxSystemTileWidthFilter;
        private bool _canRemoveMaxTileLengthFilter;
        private bool _canRemoveWallCeilingPressureFilter;
        private bool _canRemoveWallHeightCeilingSpanFilter;
        private bool _canRemoveShowMaxStudSpacingOnlyFilter;
        private bool _canRemoveShowMinStudSpacingOnlyFilter;
        private bool _canRemoveMasonryTypeFilter;
        private bool _canRemoveStudWidthFilter;
        private bool _canRemoveFramingConfigurationFilter;
        private bool _canRemoveColumnTypeFilter;
        private bool _canRemoveFixingTypeFilter;
        private bool _canRemoveFlooringTypeFilter;
        private bool _canRemoveEdgeProfileFilter;
        private bool _canRemoveNRCFilter;
        private bool _canRemoveCACFilter;
        private bool _canRemoveLRRatingFilter;
        private bool _canRemoveRecycledContentFilter;

        /// <summary>
        /// Text searched for inside each wall's Ref, ignoring case.
        /// </summary>
        private string _systemNumber;
        private bool _canRemoveSystemNumberFilter;

        /// <summary>
        /// Attachment flag for FilterByMaterial, shared by all three material slots.
        /// </summary>
        private bool _canRemoveMaterialFilter;
        /// <summary>
        /// Rows from ExcelHelper.ExtractExcel, read once in Load. GetSolutionAnswers filters them
        /// by class, stories and framing.
        /// </summary>
        private IList<SolutionAnswers> _solutionsParsedFromDb;
        /// <summary>
        /// When true, the folder grids also list items saved in descendant folders.
        /// </summary>
        private bool _showSubFolderProducts = false;
        /// <summary>
        /// Passed to TransformWallToArchicadJson by both Draw and ExportFile.
        /// </summary>
        private string _customIndexNumber;
        /// <summary>
        /// Set true by the type-change handler just before it calls ResetFilters; ResetFilters sets
        /// it back to false as its last step.
        /// </summary>
        private bool _wallCeilingTypeReset;

        /// <summary>
        /// The current user's roaming application data folder, resolved once when the class is
        /// first used.
        /// </summary>
        private static string AppDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

        #endregion

        #region Constructors

        /// <summary>
        /// The constructor's steps run in order: analytics, services, the communication service,
        /// messenger registrations, dispatcher binding and commands. Only then come the upgrade
        /// window and Load, which need all of the above.
        /// </summary>
        public MainViewModel(IWallService wallService, IFilterService filterService, IFolderService folderService, IArchicadService archicadService, ISettingsService settingsService, IAnalyticsService analyticsService)
        {
            // The key comes from app settings and the user name identifies the session. The start
            // event is flushed at once.
            _analyticsService = analyticsService;
            _analyticsService.SetupAnalytics(ConfigurationManager.AppSettings["AppInsightsKey"], Environment.UserName, true);
            _analyticsService.TrackEvent("Started", null, null);
            _analyticsService.Flush();

            // Services are stored before Load reads them at the end of the constructor.
            _wallService = wallService;
            _filterService = filterService;
            _folderService = folderService;
            _archicadService = archicadService;
            _settingsService = settingsService;

            // The connector needs the communication service that is being built around it. The
            // Lazy defers reading the field until after this assignment; reading it during
            // construction would yield null.
            _archicadCommunicationService = new CommunicationService(new ArchicadConnector(new Lazy<IArchicadCommunicationService>(() => _archicadCommunicationService)));
            // Starts clean. The first ApplyFilter call sets it to true.
            IsDirty = false;

            // Registered in the constructor so that the token is received as soon as the view
            // hands over its CollectionViewSource. Cleanup unregisters it.
            Messenger.Default.Register<ViewCollectionViewSourceMessageToken>(this, Handle_ViewCollectionViewSourceMessageToken);
            // Each IsBusyMessage copies its flag into IsBusy, whose setter raises a change only
            // when the value differs.
            Messenger.Default.Register<IsBusyMessage>(this, e => IsBusy = e.IsBusy);
            // Opens the same updates window as an upgrade start; Globals.IsForArchicad chooses
            // which one.
            Messenger.Default.Register<OpenWhatsNewMessage>(this, e => ShowAppropriateUpdatesView());

            // ClearFilters and the property-change handler use Execute.OnUIThread, so the
            // dispatcher must be bound before the commands and Load run.
            Execute.InitializeWithDispatcher();

            // Only ResetFiltersCommand is created here. The other commands are built lazily, on
            // the first read of their getters.
            InitializeCommands();

            // On an upgrade run the updates window opens before Load, so it appears ahead of the
            // help window that Load may open.
            if (_settingsService.GetGeneralSettings().IsUpgrade)
            {
                ShowAppropriateUpdatesView();
                _settingsService.SaveUpdate();
            }
            // Settings are fetched again here, after SaveUpdate, rather than reusing the result of
            // the check above.
            IsExportButtonSettingSelected = _settingsService.GetGeneralSettings().ShowExportButton;
            // Load runs last because it subscribes the property-change handler and fills the lists
            // the filters and material setters depend on.
            Load();
        }

        #endregion

        /// <summary>
        /// Set only by Handle_ViewCollectionViewSourceMessageToken. Every filter handler is
        /// attached to and detached from this object.
        /// </summary>
        public CollectionViewSource DataSource { get; set; }
        /// <summary>
        /// Raises a change so bindings can follow it. ResetFilters reads it to decide whether to
        /// re-raise the selected type.
        /// </summary>
        public bool WallCeilingTypeReset
        {
            get { return _wallCeilingTypeReset; }
            set
            {
                _wallCeilingTypeReset = value;
                RaisePropertyChanged("WallCeilingTypeReset");
            }
        }
        /// <summary>
        /// Index text from the user, handed to the JSON transform for both drawing and export.
        /// </summary>
        public string CustomIndexNumber
        {
            get { return _customIndexNumber; }
            set
            {
                _customIndexNumber = value;
                RaisePropertyChanged("CustomIndexNumber");
            }
        }
        /// <summary>
        /// Private flag: false after construction, true once any ApplyFilter call has run.
        /// </summary>
        private bool IsDirty { get; set; }
        /// <summary>
        /// Filled by SetFoldersDataGrid and then copied into FoldersWallType. These three plain
        /// lists raise no change themselves.
        /// </summary>
        public List<Wall> FoldersWallList { get; set; }
        public List<Wall> FoldersCeilingList { get; set; }
        public List<Wall> FoldersAcousticTilesList { get; set; }

        #region Properties

        #region Top Bar Form Properties

        /// <summary>
        /// Private auto-properties with field-style names act as backing stores for the wizard
        /// answers. They raise nothing.
        /// </summary>
        private string _buildingClass { get; set; }
        /// <summary>
        /// Raises no change for itself. Only Step1Selection, which is set from it, notifies
        /// bindings.
        /// </summary>
        public string BuildingClass
        {
            get { return _buildingClass; }
            set
            {
                _buildingClass = value;
                // The value must not be null. The text before the first comma becomes the step
                // label, e.g. "5,6" shows "Class 5".
                this.Step1Selection = "Class " + this.BuildingClass.Split(',')[0];
            }
        }

        private string _stories { get; set; }
        /// <summary>
        /// Also sets Step2Selection, the label for the second wizard step. The property itself
        /// raises no change.
        /// </summary>
        public string Stories
        {
            get { return _stories; }
            set {
                _stories = value;
                this.Step2Selection = value;
                // "4" is the top choice and reads as four or more: "1" gives "1 Level", "2" gives
                // "2 Levels", "4" gives "4+ Levels".
                if (value == "1")
                {
                    this.Step2Selection += " Level";
                }
                else if (value == "4")
                {
                    this.Step2Selection += "+ Levels";
                }
                else
                {
                    this.Step2Selection += " Levels";
                }
            }
        }

        private string _framing { get; set; }
        /// <summary>
        /// Step3Selection becomes the value followed by " Framing", so "Steel" shows "Steel
        /// Framing".
        /// </summary>
        public string Framing
        {
            get { return _framing; }
            set
            {
                _framing = value;
                this.Step3Selection = value + " Framing";
            }
        }

        #endregion

        private IList<Folder> _folders { get; set; }
        /// <summary>
        /// Tree of root folders built by TransformToFolders. RefreshFolders replaces the whole list
        /// after a folder change.
        /// </summary>
        public IList<Folder> Folders
        {
            get { return _folders; }
            set
            {
                _folders = value;
                RaisePropertyChanged("Folders");
            }
        }

        #region MaterialFilterFields
        /// <summary>
        /// True means include (a matching product must be present) and false means exclude. All
        /// three start as include, and RemoveMaterialFilter sets them back.
        /// </summary>
        private bool _materialFilter1IsAdd = true;
        private bool _materialFilter2IsAdd = true;
        private bool _materialFilter3IsAdd = true;
        #endregion

        #region Checkbox Filter Fields

        /// <summary>
        /// These are bit flags. 63 is the six impact/moisture/mould bits together, and 127 adds
        /// NotRequired (64).
        /// </summary>
        [Flags]
        public enum CheckboxFilterType
        {
            None = 0,
            Impact1 = 1,
            Impact2 = 2,
            Moisture1 = 4,
            Moisture2 = 8,
            Mould1 = 16,
            Mould2 = 32,
            NotRequired = 64,
            AllExceptNotRequired = 63,
            All = 127
        }

        /// <summary>
        /// Names one filter input for ApplyFilter. Every value except None has a case there, and
        /// several values map to one shared handler.
        /// </summary>
        private enum FilterField
        {
            FireResistanceLevel = 0,
            RwWall = 1,
            RwCtrWall = 2,
            RwWallValue = 3,
            RwCeiling = 4,
            RwCtrCeiling = 5,
            RwCeilingValue = 6,
            MaxSystemTileWidth = 7,
            MaxTileLength = 8,
            WallCeilingPressure = 9,
            WallHeightCeilingSpan = 10,
            ShowMaxStudSpacingOnly = 11,
            ShowMinStudSpacingOnly = 12,
            StudWidth = 13,
            FramingConfiguration = 14,
            MasonaryType = 15,
            ColumnType = 16,
            FixingType = 17,
            FlooringType = 18,
            EdgeProfile = 19,
            NRC = 20,
            CAC = 21,
            LRRating = 22,
            RecycledContent = 23,
            None = 24,
            SystemNumber = 25,
            Material = 26
        }

        /// <summary>
        /// Current checkbox combination as bit flags. It starts as None, and ClearFilters sets it
        /// back to None.
        /// </summary>
        private CheckboxFilterType _selectedFilterType;
        /// <summary>
        /// Key of the wall property column that FilterByCheckboxFilter tests, recomputed from the
        /// flags on each change. Empty switches the check off.
        /// </summary>
        private string _selectedCheckboxFilterName = string.Empty;

        /// <summary>
        /// The getter reads the flag. The setter leaves the change to this bit to
        /// SelectRequiredFilterType and first clears only the dependent Mould1.
        /// </summary>
        public bool IsImpact1Selected
        {
            get { return _selectedFilterType.HasFlag(CheckboxFilterType.Impact1); }
            
            set
            {
                // Mould1 is only kept with both Impact1 and Moisture1 set (see IsMould1Selected),
                // so clearing Impact1 also clears Mould1.
                if (!value && _selectedFilterType.HasFlag(CheckboxFilterType.Mould1))
                {
                    _selectedFilterType &= ~CheckboxFilterType.Mould1;
                    RaisePropertyChanged("IsMould1Selected");
                }

                // This raise comes before the bit changes, so a reader at this point still sees
                // the old state. SelectRequiredFilterType raises the same name again after the
                // change.
                RaisePropertyChanged("IsImpact1Selected");
                SelectRequiredFilterType(value, CheckboxFilterType.Impact1, "IsImpact1Selected");
            }
        }

        /// <summary>
        /// Mirror of IsImpact1Selected for the second set, tied to Mould2 instead of Mould1.
        /// </summary>
        public bool IsImpact2Selected
        {
            get { return _selectedFilterType.HasFlag(CheckboxFilterType.Impact2); }
            set
            {
                if (!value && _selectedFilterType.HasFlag(CheckboxFilterType.Mould2))
                {
                    _selectedFilterType &= ~CheckboxFilterType.Mould2;
                    RaisePropertyChanged("IsMould2Selected");
                }

                RaisePropertyChanged("IsImpact2Selected");
                SelectRequiredFilterType(value, CheckboxFilterType.Impact2, "IsImpact2Selected");
            }
        }

        /// <summary>
        /// Clearing Moisture1 also drops Mould1, by the same rule as for Impact1.
        /// </summary>
        public bool IsMoisture1Selected
        {
            get { return _selectedFilterType.HasFlag(CheckboxFilterType.Moisture1); }
            set
            {
                if (!value && _selectedFilterType.HasFlag(CheckboxFilterType.Mould1))
                {
                    _selectedFilterType &= ~CheckboxFilterType.Mould1;
                    RaisePropertyChanged("IsMould1Selected");
                }

                RaisePropertyChanged("IsMoisture1Selected");
                SelectRequiredFilterType(value, CheckboxFilterType.Moisture1, "IsMoisture1Selected");
            }
        }

        /// <summary>
        /// Mirror of IsMoisture1Selected, tied to Mould2.
        /// </summary>
        public bool IsMoisture2Selected
        {
            get { return _selectedFilterType.HasFlag(CheckboxFilterType.Moisture2); }
            set
            {              
                if (!value && _selectedFilterType.HasFlag(CheckboxFilterType.Mould2))
                {
                    _selectedFilterType &= ~CheckboxFilterType.Mould2;
                    RaisePropertyChanged("IsMould2Selected");
                }

                RaisePropertyChanged("IsMoisture2Selected");
                SelectRequiredFilterType(value, CheckboxFilterType.Moisture2, "IsMoisture2Selected");
            }
        }

        /// <summary>
        /// Worked case: from None, setting Mould1 gives Impact1|Moisture1|Mould1, that is 1+4+16 =
        /// 21. That maps to "M-N" when both sides are enabled and to "MM-M" when only long is.
        /// </summary>
        public bool IsMould1Selected
        {
            get { return _selectedFilterType.HasFlag(CheckboxFilterType.Mould1); }
            set
            {
                // Keeps the rule that Mould1 implies Impact1 and Moisture1. Clearing Mould1 leaves
                // those two set.
                if (value)
                {
                    _selectedFilterType |= CheckboxFilterType.Impact1;
                    _selectedFilterType |= CheckboxFilterType.Moisture1;

                    RaisePropertyChanged("IsMoisture1Selected");
                    RaisePropertyChanged("IsImpact1Selected");

                }
                RaisePropertyChanged("IsMould1Selected");
                SelectRequiredFilterType(value, CheckboxFilterType.Mould1, "IsMould1Selected");
            }
        }

        /// <summary>
        /// From None, setting Mould2 gives Impact2|Moisture2|Mould2, that is 2+8+32 = 42, which
        /// maps to the same names as the Mould1 case.
        /// </summary>
        public bool IsMould2Selected
        {
            get { return _selectedFilterType.HasFlag(CheckboxFilterType.Mould2); }
            set
            {
                // Keeps the rule that Mould2 implies Impact2 and Moisture2.
                if (value)
                {
                    _selectedFilterType |= CheckboxFilterType.Impact2;
                    _selectedFilterType |= CheckboxFilterType.Moisture2;

                    RaisePropertyChanged("IsMoisture2Selected");
                    RaisePropertyChanged("IsImpact2Selected");
                }
                RaisePropertyChanged("IsMould2Selected");
                SelectRequiredFilterType(value, CheckboxFilterType.Mould2, "IsMould2Selected");
            }
        }

        public bool IsNotRequiredSelected
        {
            get { return _selectedFilterType.HasFlag(CheckboxFilterType.NotRequired); }
            set
            {
                // NotRequired excludes every other option. The others are wiped without
                // reapplying, then the filter is applied with only NotRequired set (the "NotReq"
                // column).
                if (value)
                {
                    // ClearFilters(false) resets the flags and raises all seven checkbox
                    // properties without computing a column name, so the name is computed only
                    // once, just below.
                    ClearFilters(false);
                    // Assigned rather than OR-ed, so NotRequired alone (64) is stored, which both
                    // lookup tables map to "NotReq".
                    _selectedFilterType = CheckboxFilterType.NotRequired;
                    RaiseCheckboxFilterChanged();
                }
                else
                {
                    // Only the NotRequired bit is cleared here. When another box is ticked,
                    // SelectRequiredFilterType has already set that box's bit before calling this
                    // setter.
                    _selectedFilterType &= ~CheckboxFilterType.NotRequired;
                    // The filter is re-run here only when nothing is left. Otherwise
                    // SelectRequiredFilterType applies it after this returns.
                    if (_selectedFilterType == 0)
                    {
                        RaiseCheckboxFilterChanged();
                    }                 
                }
                RaisePropertyChanged("IsNotRequiredSelected");
                
            }
        }

        /// <summary>
        /// Common end point of every checkbox change: compute the column name, then reattach the
        /// checkbox handler so the view filters again.
        /// </summary>
        private void RaiseCheckboxFilterChanged()
        {
            // The name is recomputed from the current flags and Filters on every change.
            _selectedCheckboxFilterName = GetFilterColumnName(AreBothSideEnabled());
            ApplyCheckBoxFilter(_selectedCheckboxFilterName);
        }

        private string GetFilterColumnName(bool? areBothSideEnabled)
        {
            var columnName = string.Empty;
            // There are two lookup tables. True selects the names used when both sides are
            // enabled, false the long-only names, and null (nothing enabled) leaves the name
            // empty. A flag combination not listed also yields an empty name, which switches the
            // checkbox filter off. Example: Impact1|Moisture1 is "IW-N" with both sides and
            // "IWIW-IW" long-only.
            if (areBothSideEnabled.GetValueOrDefault())
            {
                switch (_selectedFilterType)
                {
                    // Both-sides table. None maps to "NN-N", so while impact or moisture is
                    // enabled, an empty selection still tests a column.
                    case CheckboxFilterType.None:
                        columnName = "NN-N";
                        break;
                    case CheckboxFilterType.Impact1:
                    case CheckboxFilterType.Impact2:
                        columnName = "I-N";
                        break;
                    // Both impact boxes with no moisture, 1+2 = 3, map to "II-I".
                    case CheckboxFilterType.Impact1 | CheckboxFilterType.Impact2:
                        columnName = "II-I";
                        break;
                    case CheckboxFilterType.Moisture1:
                    case CheckboxFilterType.Moisture2:
                        columnName = "W-N";
                        break;
                    case CheckboxFilterType.Moisture1 | CheckboxFilterType.Moisture2:
                        columnName = "WW-W";
                        break;
                    case CheckboxFilterType.Impact1 | CheckboxFilterType.Moisture1 | CheckboxFilterType.Mould1:
                    case CheckboxFilterType.Impact2 | CheckboxFilterType.Moisture2 | CheckboxFilterType.Mould2:
                        columnName = "M-N";
                        break;
                    // All six boxes together, 63, map to "MM-M". The setters keep NotRequired from
                    // being combined with the other bits.
                    case CheckboxFilterType.AllExceptNotRequired:
                        columnName = "MM-M";
                        break;
                    case CheckboxFilterType.Impact1 | CheckboxFilterType.Moisture1:
                    case CheckboxFilterType.Impact2 | CheckboxFilterType.Moisture2:
                        columnName = "IW-N";
                        break;
                    // Worked case: Impact2|Moisture1 is 2+4 = 6 and maps to "I-W".
                    // Impact1|Moisture2 is 1+8 = 9 and maps to the same name.
                    case CheckboxFilterType.Impact2 | CheckboxFilterType.Moisture1:
                    case CheckboxFilterType.Impact1 | CheckboxFilterType.Moisture2:
                        columnName = "I-W";
                        break;
                    case CheckboxFilterType.Impact1 | CheckboxFilterType.Impact2 | CheckboxFilterType.Moisture1:
                    case CheckboxFilterType.Impact1 | CheckboxFilterType.Impact2 | CheckboxFilterType.Moisture2:
                        columnName = "IW-I";
                        break;
                    case CheckboxFilterType.Impact1 | CheckboxFilterType.Moisture1 | CheckboxFilterType.Moisture2:
                    case CheckboxFilterType.Impact2 | CheckboxFilterType.Moisture1 | CheckboxFilterType.Moisture2:
                        columnName = "IW-W";
                        break;
                    case CheckboxFilterType.Impact1 | CheckboxFilterType.Impact2 | CheckboxFilterType.Moisture1 | CheckboxFilterType.Moisture2:
                        columnName = "IWIW-IW";
                        break;
                    case CheckboxFilterType.Impact1 | CheckboxFilterType.Impact2 | CheckboxFilterType.Moisture1 | CheckboxFilterType.Mould1:
                    case CheckboxFilterType.Impact1 | CheckboxFilterType.Impact2 | CheckboxFilterType.Moisture2 | CheckboxFilterType.Mould2:
                        columnName = "M-I";
                        break;
                    case CheckboxFilterType.Impact1 | CheckboxFilterType.Moisture1 | CheckboxFilterType.Moisture2 | CheckboxFilterType.Mould1:
                    case CheckboxFilterType.Impact2 | CheckboxFilterType.Moisture1 | CheckboxFilterType.Moisture2 | CheckboxFilterType.Mould2:
                        columnName = "M-W";
                        break;
                    case CheckboxFilterType.Impact1 | CheckboxFilterType.Impact2 | CheckboxFilterType.Moisture1 | CheckboxFilterType.Moisture2 | CheckboxFilterType.Mould1:
                    case CheckboxFilterType.Impact1 | CheckboxFilterType.Impact2 | CheckboxFilterType.Moisture1 | CheckboxFilterType.Moisture2 | CheckboxFilterType.Mould2:
                        columnName = "M-IW";
                        break;
                    case CheckboxFilterType.NotRequired:
                        columnName = "NotReq";
                        break;
                }
            }
            else if (areBothSideEnabled.HasValue)
            {
                // The long-only table has fewer cases. A selection of two impact boxes, such as
                // Impact1|Impact2 (3), has no case here, so the name stays empty and the checkbox
                // filter switches itself off on its next pass.
                switch (_selectedFilterType)
                {
                    case CheckboxFilterType.None:
                        columnName = "NN-N";
                        break;
                    case CheckboxFilterType.Impact1:
                    case CheckboxFilterType.Impact2:
                        columnName = "II-I";
                        break;
                    case CheckboxFilterType.Moisture1:
                    case CheckboxFilterType.Moisture2:
                        columnName = "WW-W";
                        break;
                    case CheckboxFilterType.Impact1 | CheckboxFilterType.Moisture1 | CheckboxFilterType.Mould1:
                    case CheckboxFilterType.Impact2 | CheckboxFilterType.Moisture2 | CheckboxFilterType.Mould2:
                        columnName = "MM-M";
                        break;
                    case CheckboxFilterType.Impact1 | CheckboxFilterType.Moisture1:
                    case CheckboxFilterType.Impact2 | CheckboxFilterType.Moisture2:
                        columnName = "IWIW-IW";
                        break;
                    // NotRequired maps to "NotReq" in both tables. This is also the key
                    // AreBothSideEnabled looks up in Filters.
                    case CheckboxFilterType.NotRequired:
                        columnName = "NotReq";
                        break;
                }
            }
            // A combination with no case returns the empty string rather than throwing.
            return columnName;
        }

        /// <summary>
        /// Check impact/moisture options enabled or not
        /// </summary>
        /// <returns>
        /// bool?    | enabled on 
        ///    null  |   none
        ///   false  | long only
        ///    true  | both long and short
        /// </returns>
        private bool? AreBothSideEnabled()
        {
            // With no Filters yet the answer is false, not null, so GetFilterColumnName uses the
            // long-only table and no selection maps to "NN-N".
            if (Filters == null)
            {
                return false;
            }
            // The impact/moisture options are read by position: the 15th to 20th entries of
            // Filters, in enumeration order. Among them, a true key ending in "1" counts as impact
            // across and one ending in "2" as moisture across. Reordering or inserting entries in
            // a type's ActiveFilters changes what is read here.
            var isEnableImpactAcross = Filters.Skip(14).Take(6).FirstOrDefault(f => f.Key.EndsWith("1") && f.Value).Key != null;
            var isEnableMoistureAcross = Filters.Skip(14).Take(6).FirstOrDefault(f => f.Key.EndsWith("2") && f.Value).Key != null;
            // "NotReq" is found by key anywhere in Filters, not by position like the impact and
            // moisture entries.
            var isEnableNotRequired = Filters.FirstOrDefault(f => f.Key == "NotReq" && f.Value).Key != null;            

            // Nothing enabled gives null, and GetFilterColumnName then returns an empty name
            // whatever the selection is.
            if (!isEnableImpactAcross && !isEnableMoistureAcross && !isEnableNotRequired)
            {
                return null;
            }
            // This is reached only when at least one option is on. True needs both impact and
            // moisture across; impact alone, moisture alone or only "NotReq" gives false.
            return isEnableImpactAcross && isEnableMoistureAcross;
        }

        private void SelectRequiredFilterType(bool value, CheckboxFilterType type, string propertyName)
        {
            // Sets or clears only this bit. For example, Impact1|Moisture1 (5) with Moisture1
            // cleared becomes Impact1 (1).
            _selectedFilterType = value 
                ? _selectedFilterType | type 
                : _selectedFilterType & ~type;

            // Choosing any other option while NotRequired is set clears NotRequired through its
            // property, so the two never stay set together.
            if (value &&  _selectedFilterType.HasFlag(CheckboxFilterType.NotRequired))
            {
                // That setter clears the NotRequired bit. Because other bits remain, it does not
                // run the filter itself; the call at the end of this method does.
                IsNotRequiredSelected = false;
            }

            // Raised after the bit is final, so bindings read the updated value.
            RaisePropertyChanged(propertyName);
            RaiseCheckboxFilterChanged();
        }

        /// <summary>
        /// A false applyFilter is for callers that set their own flags and apply the filter
        /// themselves, as IsNotRequiredSelected does.
        /// </summary>
        private void ClearFilters(bool applyFilter = true)
        {
            _selectedFilterType = CheckboxFilterType.None;
            _selectedCheckboxFilterName = string.Empty;

            // Raised so that every checkbox unticks, since the getters now read None.
            RaisePropertyChanged("IsNotRequiredSelected");
            RaisePropertyChanged("IsImpact1Selected");
            RaisePropertyChanged("IsImpact2Selected");
            RaisePropertyChanged("IsMoisture1Selected");
            RaisePropertyChanged("IsMoisture2Selected");
            RaisePropertyChanged("IsMould1Selected");
            RaisePropertyChanged("IsMould2Selected");

            if (applyFilter)
            {
                // The name is recomputed from the now empty flags: "NN-N" if any impact/moisture
                // option is enabled, otherwise empty. The acoustic radios and checkbox filter are
                // then refreshed on the UI thread.
                _selectedCheckboxFilterName = GetFilterColumnName(AreBothSideEnabled());
                Execute.OnUIThread(() =>
                {
                    UpdateAcousticFilters();
                    RaiseCheckboxFilterChanged();
                });
            }
        }

        private void FilterByCheckboxFilter(object sender, FilterEventArgs e)
        {
            // Once a column name is set, items that are not Wall are rejected below.
            var wall = e.Item as Wall;
            // An empty column name means no checkbox filter. The handler detaches itself during
            // this pass and leaves the item accepted.
            if (string.IsNullOrEmpty(_selectedCheckboxFilterName))
            {
                // Once detached, later refreshes skip this handler until ApplyCheckBoxFilter
                // attaches it again.
                DataSource.Filter -= FilterByCheckboxFilter;
                return;
            }
            if (wall == null)
            {
                e.Accepted = false;
                return;
            }
            // A wall is rejected only when its column holds exactly "0". A missing column or any
            // other value keeps it.
            if (wall.Properties.FirstOrDefault(f => f.Key == _selectedCheckboxFilterName && f.Value == "0").Key != null)
            {
                e.Accepted = false;
            }
        }

        /// <summary>
        /// Called by RaiseCheckboxFilterChanged after each checkbox change. Detaching for good is
        /// left to FilterByCheckboxFilter, which does it when the name is empty.
        /// </summary>
        public void ApplyCheckBoxFilter(string columnName)
        {
            // Remove-then-add keeps exactly one subscription. Changing the handlers also makes the
            // CollectionViewSource filter its items again, so this doubles as a refresh after the
            // flags change.
            DataSource.Filter -= FilterByCheckboxFilter;
            DataSource.Filter += FilterByCheckboxFilter;
        }

        #endregion

        private IEnumerable<WallCeilingType> _wallTypes;
        /// <summary>
        /// Set raises a change only when the reference differs. Load fills it from a
        /// ServiceDispatcher callback.
        /// </summary>
        public IEnumerable<WallCeilingType> WallTypes { get => _wallTypes; set => Set(ref _wallTypes, value); }

        /// <summary>
        /// Walls shown for the selected type. The type-change handler sets them from a
        /// ServiceDispatcher callback.
        /// </summary>
        public IEnumerable<Wall> Walls
        {
            get { return _walls; }
            set
            {
                // Checkbox state is cleared before the new list is stored, so each list starts
                // with no impact/moisture/mould selection.
                ClearFilters();
                _walls = value;
                // Raised after the new list is stored, so bindings rebuild from the new value.
                RaisePropertyChanged(() => Walls);
            }
        }


        /// <summary>
        /// Paired with IsCeilingType. AddAcousticRatingFilter reads both to decide which CanRemove
        /// flags to set on first attach.
        /// </summary>
        public bool IsWallType
        {
            get { return _isWallType; }
            set
            {
                _isWallType = value;
                RaisePropertyChanged(() => IsWallType);
            }
        }
        /// <summary>
        /// IsAcousticTiles and IsCeilingOnly have no setters and read this flag, so their changes
        /// are raised here as well.
        /// </summary>
        public bool IsCeilingType
        {
            get { return _isCeilingType; }
            set
            {
                _isCeilingType = value;
                RaisePropertyChanged(() => IsCeilingType);
                RaisePropertyChanged(() => IsAcousticTiles);
                RaisePropertyChanged(() => IsCeilingOnly);
            }
        }
        /// <summary>
        /// Computed on each read. Bindings are told about a change only when IsCeilingType is set.
        /// </summary>
        public bool IsCeilingOnly
        {
            get
            {
                // Compares the type's first mark number with 37 and 38, the acoustic tile marks; a
                // type without marks gives 0. With no selected type, the answer is IsCeilingType
                // alone.
                return SelectedCeilingType != null ? IsCeilingType && SelectedCeilingType.Mark.FirstOrDefault() != 37 && SelectedCeilingType.Mark.FirstOrDefault() != 38 : IsCeilingType;
            }
        }
        /// <summary>
        /// With IsCeilingType false the answer is false, whatever the cache holds.
        /// </summary>
        public bool IsAcousticTiles
        {
            get
            {
                if (IsCeilingType)
                {
                    if(SelectedCeilingType != null)
                    {
                        // The result is cached in _isAcousticTiles, so with no selected ceiling
                        // type the last computed answer is returned.
                        _isAcousticTiles = SelectedCeilingType.Mark.FirstOrDefault() == 37 || SelectedCeilingType.Mark.FirstOrDefault() == 38;
                    }
                    return _isAcousticTiles;
                }
                return false;
            }
        }

        private IEnumerable<WallCeilingType> _ceilingTypes;
        /// <summary>
        /// Ceiling counterpart of WallTypes, loaded the same way in Load.
        /// </summary>
        public IEnumerable<WallCeilingType> CeilingTypes { get => _ceilingTypes; set => Set(ref _ceilingTypes, value); }
        /// <summary>
        /// Plain auto-properties filled once in Load. They raise no change, so they must be set
        /// before the view reads them.
        /// </summary>
        public IEnumerable<FireRating> FireRatingLevel { get; set; }
        public IEnumerable<MasColFixItem> WallHeightCeilingPressure { get; set; }
        public IEnumerable<MasColFixItem> MasonaryType { get; set; }
        public IEnumerable<MasColFixItem> ColumnType { get; set; }
        public IEnumerable<MasColFixItem> FixingType { get; set; }
        public IEnumerable<MasColFixItem> EdgeProfile { get; set; }
        public IEnumerable<MasColFixItem> BCABuildingClasses { get; set; }
        public IEnumerable<MasColFixItem> StudWidth { get; set; }
        public IEnumerable<MasColFixItem> FramingConfiguration { get; set; }
        public IEnumerable<MasColFixItem> FlooringType { get; set; }
        /// <summary>
        /// Holds the blank entry first, then the keys of Globals.AvailableMaterials, in that order.
        /// </summary>
        public IEnumerable<string> Materials { get; set; }
        /// <summary>
        /// Plain setters that store and raise. No filtering happens here.
        /// </summary>
        public IEnumerable<Wall> ExternalWallRecommendedWall
        {
            get { return _externalWallRecommended; }
            set
            {
                _externalWallRecommended = value;
                RaisePropertyChanged(() => ExternalWallRecommendedWall);
            }
        }
        public IEnumerable<Wall> ExternalWallEconomicalWall
        {
            get { return _externalWallEconomical; }
            set
            {
                _externalWallEconomical = value;
                RaisePropertyChanged(() => ExternalWallEconomicalWall);
            }
        }
        public IEnumerable<Wall> ExternalWallHighPerformanceWall
        {
            get { return _externalWallHighPerformance; }
            set
            {
                _externalWallHighPerformance = value;
                RaisePropertyChanged(() => ExternalWallHighPerformanceWall);
            }
        }
        public IEnumerable<Wall> CeilingRecommended
        {
            get { return _ceilingRecommended; }
            set
            {
                _ceilingRecommended = value;
                RaisePropertyChanged(() => CeilingRecommended);
            }
        }
        public IEnumerable<Wall> CeilingEconomical
        {
            get { return _ceilingEconomical; }
            set
            {
                _ceilingEconomical = value;
                RaisePropertyChanged(() => CeilingEconomical);
            }
        }
        public IEnumerable<Wall> CeilingHighPerformance
        {
            get { return _ceilingHighPerformance; }
            set
            {
                _ceilingHighPerformance = value;
                RaisePropertyChanged(() => CeilingHighPerformance);
            }
        }
        /// <summary>
        /// Keyed by wall type name. Each list holds copies of walls, each tagged with the advantage
        /// it was recommended under. GetSolutionAnswers fills it.
        /// </summary>
        public IDictionary<string, List<Wall>> SolutionAnswersWalls
        {
            get { return _solutionAnswersWalls; }
            set
            {
                _solutionAnswersWalls = value;
                RaisePropertyChanged(() => SolutionAnswersWalls);
            }
        }
        /// <summary>
        /// Same shape as SolutionAnswersWalls, holding only the types whose name contains
        /// "ceiling".
        /// </summary>
        public IDictionary<string, List<Wall>> SolutionAnswersCeilings
        {
            get { return _solutionAnswersCeilings; }
            set
            {
                _solutionAnswersCeilings = value;
                RaisePropertyChanged(() => SolutionAnswersCeilings);
            }
        }
        /// <summary>
        /// Wall list for the folder grid, assigned from FoldersWallList in SetFoldersDataGrid.
        /// </summary>
        public IEnumerable<Wall> FoldersWallType
        {
            get { return _foldersWallType; }
            set
            {
                _foldersWallType = value;
                RaisePropertyChanged(() => FoldersWallType);
            }
        }
        public IEnumerable<Wall> FoldersCeilingType
        {
            get
            {
                return _foldersCeilingType;
            }
            set
            {
                _foldersCeilingType = value;
                RaisePropertyChanged(() => FoldersCeilingType);
            }
        }
        public IEnumerable<Wall> FoldersAcousticTilesType
        {
            get
            {
                return _foldersAcousticTilesType;
            }
            set
            {
                _foldersAcousticTilesType = value;
                RaisePropertyChanged(() => FoldersAcousticTilesType);
            }
        }
        /// <summary>
        /// Because of the equality guard, choosing the same type again raises nothing and the
        /// type-change handler does not run. ResetFilters re-raises explicitly when it needs a
        /// reload.
        /// </summary>
        public WallCeilingType SelectedWallType
        {
            get { return _selectedWallType;  }
            set
            {
                if (_selectedWallType != value)
                {
                    _selectedWallType = value;
                    RaisePropertyChanged("SelectedWallType");
                }
            }
        }
        /// <summary>
        /// Same equality guard as SelectedWallType.
        /// </summary>
        public WallCeilingType SelectedCeilingType
        {
            get { return _selectedCeilingType; }
            set
            {
                if (_selectedCeilingType != value)
                {
                    _selectedCeilingType = value;
                    RaisePropertyChanged("SelectedCeilingType");
                }
            }
        }
        /// <summary>
        /// Holds the selected type's ActiveFilters dictionary itself, not a copy. Handlers index it
        /// directly, for example Filters["FRL"], so every key an attached handler reads must exist
        /// for that type.
        /// </summary>
        public Dictionary<string, bool> Filters
        {
            get { return _filters; }
            set
            {
                _filters = value;
                RaisePropertyChanged("Filters");
            }
        }
        /// <summary>
        /// Set when a folder is chosen. SaveToFolderSelection and DeleteSelectedWallFromFolder both
        /// act on this folder.
        /// </summary>
        public Guid SelectedFolderGuid
        {
            get { return _selectedFolder; }
            set
            {
                _selectedFolder = value;
                RaisePropertyChanged("SelectedFolderGuid");
            }
        }
        /// <summary>
        /// Every property change runs UpdateCommands, so setting this enables or disables draw,
        /// export and save.
        /// </summary>
        public Wall SelectedWall
        {
            get { return _selectedWall; }
            set
            {
                _selectedWall = value;
                RaisePropertyChanged("SelectedWall");
            }
        }

        /// <summary>
        /// Set from IsBusyMessage, and set true when a wall type is chosen.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (_isBusy != value)
                {
                    _isBusy = value;
                    RaisePropertyChanged("IsBusy");
                }
            }
        }

        /// <summary>
        /// Every set ends in ApplyFilter, so it marks the view model dirty even when no filter is
        /// attached.
        /// </summary>
        public FireRating SelectedFireRatingLevel
        {
            get { return _selectedFireRatingLevel; }
            set
            {
                _selectedFireRatingLevel = value;

                // The placeholder entry added in Load means "no fire rating". It is stored as null
                // and the filter is detached. The nested set to null is not a NullFireRating, so
                // it does not recurse further.
                if (value is NullFireRating)
                {
                    _selectedFireRatingLevel = null;
                    RemoveFireResistanceLevelFilter();
                }

                RaisePropertyChanged("SelectedFireRatingLevel");
                // Null passes None, so ApplyFilter only sets IsDirty.
                ApplyFilter(_selectedFireRatingLevel != null ? FilterField.FireResistanceLevel : FilterField.None);
            }
        }


        /// <summary>
        /// Worked case: with RwCtrWall on, setting RwWall true first sets RwCtrWall false, whose
        /// setter calls ApplyFilter(None). RwWall then raises its change and attaches the acoustic
        /// handler.
        /// </summary>
        public bool RwWall
        {
            get { return _rwWall; }
            set
            {
                if (_rwWall == value) return;
                _rwWall = value;
                // Rw and Rw+Ctr are exclusive: turning one on turns the other off. The equality
                // guard stops the pair from setting each other endlessly.
                if (value) RwCtrWall = false;
                RaisePropertyChanged("RwWall");
                // Turning the radio off passes None and leaves any attached handler in place.
                // ValidateAcousticRating then skips the Rw check because RwWall is false.
                ApplyFilter(_rwWall ? FilterField.RwWall : FilterField.None);
            }
        }
        public bool RwCtrWall
        {
            get { return _rwCtrWall; }
            set
            {
                if (_rwCtrWall == value) return;
                _rwCtrWall = value;
                if (value) RwWall = false;
                RaisePropertyChanged("RwCtrWall");
                ApplyFilter(_rwCtrWall ? FilterField.RwCtrWall : FilterField.None);
            }
        }
        /// <summary>
        /// Wall rating as the user typed it, stored as text.
        /// </summary>
        public string RwWallValue
        {
            get { return _rwWallValue; }
            set
            {
                if (_rwWallValue == value) return;
                _rwWallValue = value;
                RaisePropertyChanged("RwWallValue");
                // The acoustic handler is also attached when the value is empty but a radio is on.
                // See ValidateAcousticRating for what empty values let through.
                ApplyFilter(!string.IsNullOrEmpty(_rwWallValue) || RwWall || RwCtrWall ? FilterField.RwWallValue : FilterField.None);
            }
        }
        /// <summary>
        /// Ceiling radio pair, kept exclusive in the same way as the wall pair.
        /// </summary>
        public bool RwCeiling
        {
            get { return _rwCeiling; }
            set
            {
                if (_rwCeiling == value) return;
                _rwCeiling = value;
                if (value) RwCtrCeiling = false;
                RaisePropertyChanged("RwCeiling");
                ApplyFilter(_rwCeiling ? FilterField.RwCeiling : FilterField.None);
            }
        }
        public bool RwCtrCeiling
        {
            get { return _rwCtrCeiling; }
            set
            {
                if (_rwCtrCeiling == value) return;
                _rwCtrCeiling = value;
                if (value) RwCeiling = false;
                RaisePropertyChanged("RwCtrCeiling");
                ApplyFilter(_rwCtrCeiling ? FilterField.RwCtrCeiling : FilterField.None);
            }
        }
        /// <summary>
        /// Unlike RwWallValue, every change attaches the acoustic handler, including clearing the
        /// value.
        /// </summary>
        public string RwCeilingValue
        {
            get { return _rwCeilingValue; }
            set
            {
                if (_rwCeilingValue == value) return;
                _rwCeilingValue = value;
                RaisePropertyChanged("RwCeilingValue");
                ApplyFilter(FilterField.RwCeilingValue);
            }
        }
        /// <summary>
        /// Setting null passes None and attaches nothing. A real item attaches the shared pressure
        /// handler.
        /// </summary>
        public MasColFixItem SelectedWallCeilingPressure
        {
            get { return _selectedWallCeilingPressure; }
            set
            {
                if (_selectedWallCeilingPressure == value) return;
                _selectedWallCeilingPressure = value;
                RaisePropertyChanged("SelectedWallCeilingPressure");
                ApplyFilter(_selectedWallCeilingPressure != null ? FilterField.WallCeilingPressure : FilterField.None);
            }
        }
        /// <summary>
        /// Every change, including clearing the text, attaches the shared pressure handler through
        /// ApplyFilter.
        /// </summary>
        public string WallHeightCeilingSpan
        {
            get { return _wallHeightCeilingSpan; }
            set
            {
                if (_wallHeightCeilingSpan == value) return;
                _wallHeightCeilingSpan = value;
                RaisePropertyChanged("WallHeightCeilingSpan");
                ApplyFilter(FilterField.WallHeightCeilingSpan);
            }
        }
        /// <summary>
        /// Ticking either spacing box changes which column set the pressure check reads. Both boxes
        /// feed the same handler.
        /// </summary>
        public bool ShowMaxStudSpacingOnly
        {
            get { return _showMaxStudSpacingOnly; }
            set
            {
                if (_showMaxStudSpacingOnly == value) return;
                _showMaxStudSpacingOnly = value;
                RaisePropertyChanged("ShowMaxStudSpacingOnly");
                ApplyFilter(FilterField.ShowMaxStudSpacingOnly);
            }
        }
        public bool ShowMinStudSpacingOnly
        {
            get { return _showMinStudSpacingOnly; }
            set
            {
                if (_showMinStudSpacingOnly == value) return;
                _showMinStudSpacingOnly = value;
                RaisePropertyChanged("ShowMinStudSpacingOnly");
                ApplyFilter(FilterField.ShowMinStudSpacingOnly);
            }
        }
        /// <summary>
        /// Every change reattaches FilterByMaxSystemTileWidth, which makes the view filter again
        /// with the new text.
        /// </summary>
        public string MaxSystemTileWidth
        {
            get { return _maxSystemTileWidth; }
            set
            {
                if (_maxSystemTileWidth == value) return;
                _maxSystemTileWidth = value;
                RaisePropertyChanged("MaxSystemTileWidth");
                ApplyFilter(FilterField.MaxSystemTileWidth);
            }
        }
        /// <summary>
        /// Same as MaxSystemTileWidth, for FilterByMaxTileLength.
        /// </summary>
        public string MaxTileLength
        {
            get { return _maxTileLength; }
            set
            {
                if (_maxTileLength == value) return;
                _maxTileLength = value;
                RaisePropertyChanged("MaxTileLength");
                ApplyFilter(FilterField.MaxTileLength);
            }
        }
        public MasColFixItem SelectedStudWidth
        {
            get { return _selectedStudWidth; }
            set
            {
                if (_selectedStudWidth == value) return;
                _selectedStudWidth = value;

                // The field is nulled before RemoveStudWidthFilter sets the property to null. That
                // nested set therefore hits the equality guard and returns at once. The same order
                // is used by the other list selections below.
                if (value is NullMasColFixItem)
                {
                    _selectedStudWidth = null;
                    RemoveStudWidthFilter();
                }

                RaisePropertyChanged("SelectedStudWidth");
                // After the placeholder has been nulled this passes None, so choosing the blank
                // entry leaves the filter detached.
                ApplyFilter(_selectedStudWidth != null ? FilterField.StudWidth : FilterField.None);
            }
        }
        /// <summary>
        /// Follows the same placeholder rule as SelectedStudWidth.
        /// </summary>
        public MasColFixItem SelectedFramingConfiguration
        {
            get { return _selectedFramingConfiguration; }
            set
            {
                if (_selectedFramingConfiguration == value) return;
                _selectedFramingConfiguration = value;

                if (value is NullMasColFixItem)
                {
                    _selectedFramingConfiguration = null;
                    RemoveFramingConfigurationFilter();
                }

                RaisePropertyChanged("SelectedFramingConfiguration");
                ApplyFilter(_selectedFramingConfiguration != null ? FilterField.FramingConfiguration : FilterField.None);
            }
        }
        /// <summary>
        /// Same placeholder rule. The masonry handler tests the selected item's Value with
        /// Contains.
        /// </summary>
        public MasColFixItem SelectedMasonaryType
        {
            get { return _selectedMasonaryType; }
            set
            {
                if (_selectedMasonaryType == value) return;
                _selectedMasonaryType = value;

                if (value is NullMasColFixItem)
                {
                    _selectedMasonaryType = null;
                    RemoveMasonryTypeFilter();
                }

                RaisePropertyChanged("SelectedMasonaryType");
                ApplyFilter(_selectedMasonaryType != null ? FilterField.MasonaryType : FilterField.None);
            }
        }
        /// <summary>
        /// Same placeholder rule, for the column handler.
        /// </summary>
        public MasColFixItem SelectedColumnType
        {
            get { return _selectedColumnType; }
            set
            {
                if (_selectedColumnType == value) return;
                _selectedColumnType = value;

                if (value is NullMasColFixItem)
                {
                    _selectedColumnType = null;
                    RemoveColumnTypeFilter();
                }

                RaisePropertyChanged("SelectedColumnType");
                ApplyFilter(_selectedColumnType != null ? FilterField.ColumnType : FilterField.None);
            }
        }
        /// <summary>
        /// Same placeholder rule. The fixing handler also rejects walls whose FixingType is empty.
        /// </summary>
        public MasColFixItem SelectedFixingType
        {
            get { return _selectedFixingType; }
            set
            {
                if (_selectedFixingType == value) return;
                _selectedFixingType = value;

                if (value is NullMasColFixItem)
                {
                    _selectedFixingType = null;
                    RemoveFixingTypeFilter();
                }


                RaisePropertyChanged("SelectedFixingType");
                ApplyFilter(_selectedFixingType != null ? FilterField.FixingType : FilterField.None);
            }
        }
        /// <summary>
        /// Same placeholder rule. The flooring handler is switched by the "AcousticI2" flag.
        /// </summary>
        public MasColFixItem SelectedFlooringType
        {
            get { return _selectedFlooringType; }
            set
            {
                if (_selectedFlooringType == value) return;
                _selectedFlooringType = value;

                if (value is NullMasColFixItem)
                {
                    _selectedFlooringType = null;
                    RemoveFlooringTypeFilter();
                }

                RaisePropertyChanged("SelectedFlooringType");
                ApplyFilter(_selectedFlooringType != null ? FilterField.FlooringType : FilterField.None);
            }
        }

        /// <summary>
        /// Each change reattaches FilterBySystemNumber. The text is matched inside Ref, ignoring
        /// case.
        /// </summary>
        public string SystemNumber
        {
            get { return _systemNumber; }
            set
            {
                if (_systemNumber == value) return;
                _systemNumber = value;
                RaisePropertyChanged("SystemNumber");
                ApplyFilter(FilterField.SystemNumber);
            }
        }

        #region MaterialFilters

        /// <summary>
        /// Switching between include and exclude reattaches the material handler, so the view
        /// filters again at once.
        /// </summary>
        public bool MaterialFilter1IsAdd
        {
            get => _materialFilter1IsAdd;
            set
            {
                if (_materialFilter1IsAdd == value) return;
                _materialFilter1IsAdd = value;
                RaisePropertyChanged("MaterialFilter1IsAdd");
                ApplyFilter(FilterField.Material);
            }
        }

        public bool MaterialFilter2IsAdd
        {
            get => _materialFilter2IsAdd;
            set
            {
                if (_materialFilter2IsAdd == value) return;
                _materialFilter2IsAdd = value;
                RaisePropertyChanged("MaterialFilter2IsAdd");
                ApplyFilter(FilterField.Material);
            }
        }
        public bool MaterialFilter3IsAdd
        {
            get => _materialFilter3IsAdd;
            set
            {
                if (_materialFilter3IsAdd == value) return;
                _materialFilter3IsAdd = value;
                RaisePropertyChanged("MaterialFilter3IsAdd");
                ApplyFilter(FilterField.Material);
            }
        }

        public string SelectedMaterialFilter1
        {
            get { return _selectedMaterialFilter1; }
            set
            {
                if (_selectedMaterialFilter1 == value) return;
                _selectedMaterialFilter1 = value;
                // Materials.First() is the blank entry prepended in Load, and choosing it clears
                // the slot to null. Materials must be loaded before this setter runs.
                if (value == Materials.First())
                {
                    _selectedMaterialFilter1 = null;
                }
                RaisePropertyChanged("SelectedMaterialFilter1");
                ApplyFilter(FilterField.Material);
            }
        }
        /// <summary>
        /// Same as slot 1, except that the blank entry is cleared with a second property set.
        /// </summary>
        public string SelectedMaterialFilter2
        {
            get { return _selectedMaterialFilter2; }
            set
            {
                if (_selectedMaterialFilter2 == value) return;
                _selectedMaterialFilter2 = value;
                if (value == Materials.First())
                {
                    _selectedMaterialFilter2 = null;
                    // The field is already null, so this nested set returns at the guard.
                    SelectedMaterialFilter2 = null;
                }
                RaisePropertyChanged("SelectedMaterialFilter2");
                ApplyFilter(FilterField.Material);
            }
        }
        public string SelectedMaterialFilter3
        {
            get { return _selectedMaterialFilter3; }
            set
            {
                if (_selectedMaterialFilter3 == value) return;
                _selectedMaterialFilter3 = value;
                if (value == Materials.First())
                {
                    _selectedMaterialFilter3 = null;
                    SelectedMaterialFilter3 = null;
                }
                RaisePropertyChanged("SelectedMaterialFilter3");
                ApplyFilter(FilterField.Material);
            }
        }

        #endregion
        
        /// <summary>
        /// Same placeholder rule as the other lists. RemoveEdgeProfileFilter detaches the handler
        /// before it nulls this selection.
        /// </summary>
        public MasColFixItem SelectedEdgeProfile
        {
            get { return _selectedEdgeProfile; }
            set
            {
                if (_selectedEdgeProfile == value) return;
                _selectedEdgeProfile = value;

                if (value is NullMasColFixItem)
                {
                    _selectedEdgeProfile = null;
                    RemoveEdgeProfileFilter();
                }
                RaisePropertyChanged("SelectedEdgeProfile");
                ApplyFilter(_selectedEdgeProfile != null ? FilterField.EdgeProfile : FilterField.None);
            }
        }
        /// <summary>
        /// Decimal text that FilterByNRC compares with the wall's "RwNRC" property.
        /// </summary>
        public string NRC
        {
            get { return _nrc; }
            set
            {
                if (_nrc == value) return;
                _nrc = value;
                RaisePropertyChanged("NRC");
                ApplyFilter(FilterField.NRC);
            }
        }
        /// <summary>
        /// Integer text that FilterByCAC compares with the wall's "LnwCICAC" property.
        /// </summary>
        public string CAC
        {
            get { return _cac; }
            set
            {
                if (_cac == value) return;
                _cac = value;
                RaisePropertyChanged("CAC");
                ApplyFilter(FilterField.CAC);
            }
        }
        /// <summary>
        /// Decimal text compared with the wall's "LR_Rating" property.
        /// </summary>
        public string LRRating
        {
            get { return _lrRating; }
            set
            {
                if (_lrRating == value) return;
                _lrRating = value;
                RaisePropertyChanged("LRRating");
                ApplyFilter(FilterField.LRRating);
            }
        }
        /// <summary>
        /// Decimal text compared with the wall's "Recycle-filter" property.
        /// </summary>
        public string RecycledContent
        {
            get { return _recycledContent; }
            set
            {
                if (_recycledContent == value) return;
                _recycledContent = value;
                RaisePropertyChanged("RecycledContent");
                ApplyFilter(FilterField.RecycledContent);
            }
        }

        /// <summary>
        /// The CanRemove properties raise on every set, even when the value is unchanged, so
        /// listeners hear each attach and removal.
        /// </summary>
        public bool CanRemoveTestFilter
        {
            get { return _canRemoveTestFilter; }
            set
            {
                _canRemoveTestFilter = value;
                RaisePropertyChanged("CanRemoveTestFilter");
            }
        }
        /// <summary>
        /// True while FilterByFireResistanceLevel is attached.
        /// </summary>
        public bool CanRemoveFireResistanceLevelFilter
        {
            get { return _canRemoveFireResistanceLevelFilter; }
            set
            {
                _canRemoveFireResistanceLevelFilter = value;
                RaisePropertyChanged("CanRemoveFireResistanceLevelFilter");
            }
        }
        /// <summary>
        /// The six acoustic flags all stand for the one FilterByAcousticRating handler. On first
        /// attach, AddAcousticRatingFilter sets either the three wall flags or the three ceiling
        /// flags.
        /// </summary>
        public bool CanRemoveRwWallFilter
        {
            get { return _canRemoveRwWallFilter; }
            set
            {
                _canRemoveRwWallFilter = value;
                RaisePropertyChanged("CanRemoveRwWallFilter");
            }
        }
        public bool CanRemoveRwCtrWallFilter
        {
            get { return _canRemoveRwCtrWallFilter; }
            set
            {
                _canRemoveRwCtrWallFilter = value;
                RaisePropertyChanged("CanRemoveRwCtrWallFilter");
            }
        }
        public bool CanRemoveRwWallValueFilter
        {
            get { return _canRemoveRwWallValueFilter; }
            set
            {
                _canRemoveRwWallValueFilter = value;
                RaisePropertyChanged("CanRemoveRwWallValueFilter");
            }
        }
        public bool CanRemoveRwCeilingFilter
        {
            get { return _canRemoveRwCeilingFilter; }
            set
            {
                _canRemoveRwCeilingFilter = value;
                RaisePropertyChanged("CanRemoveRwCeilingFilter");
            }
        }
        public bool CanRemoveRwCtrCeilingFilter
        {
            get { return _canRemoveRwCtrCeilingFilter; }
            set
            {
                _canRemoveRwCtrCeilingFilter = value;
                RaisePropertyChanged("CanRemoveRwCtrCeilingFilter");
            }
        }
        public bool CanRemoveRwCeilingValueFilter
        {
            get { return _canRemoveRwCeilingValueFilter; }
            set
            {
                _canRemoveRwCeilingValueFilter = value;
                RaisePropertyChanged("CanRemoveRwCeilingValueFilter");
            }
        }
        /// <summary>
        /// The four pressure-group flags stand for FilterByWallCeilingPressure. Only the first two
        /// are checked before reattaching.
        /// </summary>
        public bool CanRemoveWallCeilingPressureFilter
        {
            get { return _canRemoveWallCeilingPressureFilter; }
            set
            {
                _canRemoveWallCeilingPressureFilter = value;
                RaisePropertyChanged("CanRemoveWallCeilingPressureFilter");
            }
        }
        public bool CanRemoveWallHeightCeilingSpanFilter
        {
            get { return _canRemoveWallHeightCeilingSpanFilter; }
            set
            {
                _canRemoveWallHeightCeilingSpanFilter = value;
                RaisePropertyChanged("CanRemoveWallHeightCeilingSpanFilter");
            }
        }
        public bool CanRemoveShowMaxStudSpacingOnlyFilter
        {
            get { return _canRemoveShowMaxStudSpacingOnlyFilter; }
            set
            {
                _canRemoveShowMaxStudSpacingOnlyFilter = value;
                RaisePropertyChanged("CanRemoveShowMaxStudSpacingOnlyFilter");
            }
        }
        public bool CanRemoveShowMinStudSpacingOnlyFilter
        {
            get { return _canRemoveShowMinStudSpacingOnlyFilter; }
            set
            {
                _canRemoveShowMinStudSpacingOnlyFilter = value;
                RaisePropertyChanged("CanRemoveShowMinStudSpacingOnlyFilter");
            }
        }
        public bool CanRemoveMaxSystemTileWidthFilter
        {
            get { return _canRemoveMaxSystemTileWidthFilter; }
            set
            {
                _canRemoveMaxSystemTileWidthFilter = value;
                RaisePropertyChanged("CanRemoveMaxSystemTileWidthFilter");
            }
        }
        public bool CanRemoveMaxTileLengthFilter
        {
            get { return _canRemoveMaxTileLengthFilter; }
            set
            {
                _canRemoveMaxTileLengthFilter = value;
                RaisePropertyChanged("CanRemoveMaxTileLengthFilter");
            }
        }
        public bool CanRemoveColumnTypeFilter
        {
            get { return _canRemoveColumnTypeFilter; }
            set
            {
                _canRemoveColumnTypeFilter = value;
                RaisePropertyChanged("CanRemoveColumnTypeFilter");
            }
        }
        public bool CanRemoveStudWidthFilter
        {
            get { return _canRemoveStudWidthFilter; }
            set
            {
                _canRemoveStudWidthFilter = value;
                RaisePropertyChanged("CanRemoveStudWidthFilter");
            }
        }
        public bool CanRemoveFramingConfigurationFilter
        {
            get { return _canRemoveFramingConfigurationFilter; }
            set
            {
                _canRemoveFramingConfigurationFilter = value;
                RaisePropertyChanged("CanRemoveFramingConfigurationFilter");
            }
        }
        public bool CanRemoveMasonryTypeFilter
        {
            get { return _canRemoveMasonryTypeFilter; }
            set
            {
                _canRemoveMasonryTypeFilter = value;
                RaisePropertyChanged("CanRemoveMasonryTypeFilter");
            }
        }
        public bool CanRemoveFixingTypeFilter
        {
            get { return _canRemoveFixingTypeFilter; }
            set
            {
                _canRemoveFixingTypeFilter = value;
                RaisePropertyChanged("CanRemoveFixingTypeFilter");
            }
        }
        public bool CanRemoveFlooringTypeFilter
        {
            get { return _canRemoveFlooringTypeFilter; }
            set
            {
                _canRemoveFlooringTypeFilter = value;
                RaisePropertyChanged("CanRemoveFlooringTypeFilter");
            }
        }
        public bool CanRemoveEdgeProfileFilter
        {
            get { return _canRemoveEdgeProfileFilter; }
            set
            {
                _canRemoveEdgeProfileFilter = value;
                RaisePropertyChanged("CanRemoveEdgeProfileFilter");
            }
        }
        public bool CanRemoveNRCFilter
        {
            get { return _canRemoveNRCFilter; }
            set
            {
                _canRemoveNRCFilter = value;
                RaisePropertyChanged("CanRemoveNRCFilter");
            }
        }
        public bool CanRemoveCACFilter
        {
            get { return _canRemoveCACFilter; }
            set
            {
                _canRemoveCACFilter = value;
                RaisePropertyChanged("CanRemoveCACFilter");
            }
        }
        public bool CanRemoveLRRatingFilter
        {
            get { return _canRemoveLRRatingFilter; }
            set
            {
                _canRemoveLRRatingFilter = value;
                RaisePropertyChanged("CanRemoveLRRatingFilter");
            }
        }
        public bool CanRemoveRecycledContentFilter
        {
            get { return _canRemoveRecycledContentFilter; }
            set
            {
                _canRemoveRecycledContentFilter = value;
                RaisePropertyChanged("CanRemoveRecycledContentFilter");
            }
        }

        public bool CanRemoveSystemNumberFilter
        {
            get { return _canRemoveSystemNumberFilter; }
            set
            {
                _canRemoveSystemNumberFilter = value;
                RaisePropertyChanged("CanRemoveSystemNumberFilter");
            }
        }

        /// <summary>
        /// Shared by all three material slots.
        /// </summary>
        public bool CanRemoveMaterialFilter
        {
            get { return _canRemoveMaterialFilter; }
            set
            {
                _canRemoveMaterialFilter = value;
                RaisePropertyChanged("CanRemoveMaterialFilter");
            }
        }

        #endregion

        #region Filter Methods

        /// <summary>
        /// Every change marks the view model dirty. Several fields share one Add method; None
        /// attaches nothing.
        /// </summary>
        private void ApplyFilter(FilterField field)
        {
            // Set before the switch, so a None call still marks the view model dirty.
            IsDirty = true;

            switch (field)
            {
                case FilterField.FireResistanceLevel:
                    AddFireResistanceLevel();
                    break;
                // All six acoustic inputs share FilterByAcousticRating, which reads every value on
                // each pass.
                case FilterField.RwWall:
                case FilterField.RwCtrWall:
                case FilterField.RwWallValue:
                case FilterField.RwCeiling:
                case FilterField.RwCtrCeiling:
                case FilterField.RwCeilingValue:
                    AddAcousticRatingFilter();
                    break;
                // Pressure, span and both spacing boxes share FilterByWallCeilingPressure.
                case FilterField.WallCeilingPressure:
                case FilterField.WallHeightCeilingSpan:
                case FilterField.ShowMaxStudSpacingOnly:
                case FilterField.ShowMinStudSpacingOnly:
                    AddWallCeilingPressureFilter();
                    break;
                case FilterField.MaxSystemTileWidth:
                    AddMaxSystemTileWidth();
                    break;
                case FilterField.MaxTileLength:
                    AddMaxTileLength();
                    break;
                case FilterField.MasonaryType:
                    AddMasonaryTypeFilter();
                    break;
                case FilterField.ColumnType:
                    AddColumnTypeFilter();
                    break;
                case FilterField.FixingType:
                    AddFixingTypeFilter();
                    break;
                case FilterField.EdgeProfile:
                    AddEdgeProfileFilter();
                    break;
                case FilterField.NRC:
                    AddNRCFilter();
                    break;
                case FilterField.CAC:
                    AddCACFilter();
                    break;
                case FilterField.LRRating:
                    AddLRRatingFilter();
                    break;
                case FilterField.RecycledContent:
                    AddRecycledContentFilter();
                    break;
                case FilterField.SystemNumber:
                    AddSystemNumberFilter();
                    break;
                case FilterField.Material:
                    AddMaterialFilter();
                    break;
                case FilterField.StudWidth:
                    AddStudWidthFilter();
                    break;
                case FilterField.FramingConfiguration:
                    AddFramingConfigurationFilter();
                    break;
                case FilterField.FlooringType:
                    AddFlooringTypeFilter();
                    break;
            }
        }

        #region FireResistanceLevel
        /// <summary>
        /// Rejects anything that is not a Wall. A Wall is kept or dropped by
        /// ValidateFireResistanceLevel.
        /// </summary>
        private void FilterByFireResistanceLevel(object sender, FilterEventArgs e)
        {
            var wall = e.Item as Wall;
            if (wall == null)
            {
                e.Accepted = false;
                return;
            }
            if (!ValidateFireResistanceLevel(wall))
            {
                e.Accepted = false;
            }

        }
        /// <summary>
        /// Filters must contain "FRL", and SelectedFireRatingLevel must be set while that flag is
        /// on.
        /// </summary>
        private bool ValidateFireResistanceLevel(Wall wall)
        {
            // If filter is off, yield all walls
            if (!Filters["FRL"]) return true;
            // Rank 1 prefers the non-load rating and falls back to FireRating when it is empty.
            // Rank 0 reads FireRating only. Any other rank rejects every wall.
            if (SelectedFireRatingLevel.Rank == 1)
            {
                string fireRating = null;

                // TryGetValue leaves fireRating null when the key is missing, which counts as
                // empty below.
                wall.Properties.TryGetValue(WallPropertyNames.FireRatingNonLoad, out fireRating);
                if (string.IsNullOrEmpty(fireRating))
                {
                    wall.Properties.TryGetValue(WallPropertyNames.FireRating, out fireRating);
                }

                // This is a substring match: a wall passes when any listed value contains its
                // rating text, so a rating that appears inside a longer listed value also matches.
                if (fireRating != null && SelectedFireRatingLevel.Values.Any(s => s.Contains(fireRating)))
                {
                    return true;
                }
            }
            else if (SelectedFireRatingLevel.Rank == 0)
            {
                // Rank 0 never reads the non-load value.
                string fireRating = null;
                wall.Properties.TryGetValue(WallPropertyNames.FireRating, out fireRating);

                if (fireRating != null && SelectedFireRatingLevel.Values.Any(s => s.Contains(fireRating)))
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Same attach rule as the other Add methods, using CanRemoveTestFilter as its flag.
        /// </summary>
        public void AddTestFilter()
        {
            if (CanRemoveTestFilter)
            {
                DataSource.Filter -= FilterByTestFilter;
                DataSource.Filter += FilterByTestFilter;
            }
            else
            {
                DataSource.Filter += FilterByTestFilter;
                CanRemoveTestFilter = true;
            }
        }
        
        private void FilterByTestFilter(object sender, FilterEventArgs e)
        {
            var wall = e.Item as Wall;
            if (wall == null)
            {
                e.Accepted = false;
                return;
            }
            // Keeps only walls with a Priority of 500 or more.
            if (wall.Priority < 500)
            {
                e.Accepted = false;
            }
        }

        public void AddFireResistanceLevel()
        {
            // The CanRemove flag records that the handler is attached. When it is set,
            // remove-then-add refreshes without a second subscription; otherwise the handler is
            // added once and the flag is set. The other Add methods follow the same pattern.
            if (CanRemoveFireResistanceLevelFilter)
            {
                DataSource.Filter -= FilterByFireResistanceLevel;
                DataSource.Filter += FilterByFireResistanceLevel;
            }
            else
            {
                DataSource.Filter += FilterByFireResistanceLevel;
                CanRemoveFireResistanceLevelFilter = true;
            }
        }

        #region Acoustic Rating

        /// <summary>
        /// Non-Wall items are rejected. Walls go through ValidateAcousticRating.
        /// </summary>
        private void FilterByAcousticRating(object sender, FilterEventArgs e)
        {
            var wall = e.Item as Wall;
            if (wall == null)
            {
                e.Accepted = false;
                return;
            }
            if (!ValidateAcousticRating(wall))
            {
                e.Accepted = false;
            }
        }

        public void AddAcousticRatingFilter()
        {
            // Any of the six acoustic flags means the handler is attached. On first attach, only
            // the flags for the current wall or ceiling type are set.
            if (CanRemoveRwWallFilter || CanRemoveRwCtrWallFilter || CanRemoveRwWallValueFilter || CanRemoveRwCeilingFilter || CanRemoveRwCtrCeilingFilter || CanRemoveRwCeilingValueFilter)
            {
                DataSource.Filter -= FilterByAcousticRating;
                DataSource.Filter += FilterByAcousticRating;
            }
            else
            {
                DataSource.Filter += FilterByAcousticRating;
                if (IsWallType)
                {
                    CanRemoveRwWallFilter = true;
                    CanRemoveRwCtrWallFilter = true;
                    CanRemoveRwWallValueFilter = true;
                }
                if (IsCeilingType)
                {
                    CanRemoveRwCeilingFilter = true;
                    CanRemoveRwCtrCeilingFilter = true;
                    CanRemoveRwCeilingValueFilter = true;
                }
            }
        }

        private bool ValidateAcousticRating(Wall wall)
        {
            // If filter is off, yield all walls
            if (!Filters["AcousticR1"] && !Filters["AcousticR2"] && !Filters["AcousticI1"] && !Filters["AcousticI2"])
            {
                return true;
            }

            // Checks that were not requested stay true, so they never reject.
            bool rw = true, rwCtr = true, lnwCI = true, lnwCICAC = true;
            // Ordinal comparison, so only the exact text "1" counts.
            var hasNoAcoustics = string.CompareOrdinal(wall.NoAcoustic, "1") == 0;

            // Check if we actually need to compare anything
            if (string.IsNullOrEmpty(RwWallValue) && string.IsNullOrEmpty(RwCeilingValue))
            {
                // With filtering on but both values empty, only walls whose NoAcoustic is "1"
                // pass.
                return hasNoAcoustics;
            }

            int enteredValue;
            if (RwWall && !string.IsNullOrEmpty(RwWallValue))
            {
                // An unparsable entry leaves 0. Walls pass when the entry does not exceed their
                // rating: entering 45 keeps RwNRC "50" and drops "40". Wall ratings must be
                // integer text, or int.Parse throws.
                int.TryParse(RwWallValue, out enteredValue);
                // RwWall reads RwNRC. While this check is requested, a wall with no value fails.
                rw = wall.RwNRC != null && !(enteredValue > int.Parse(wall.RwNRC));
            }
            if (RwCtrWall && !string.IsNullOrEmpty(RwWallValue))
            {
                int.TryParse(RwWallValue, out enteredValue);
                // Rw+Ctr reads RwCtrCAC in the same direction: entering 45 keeps "48" and drops
                // "42".
                rwCtr = wall.RwCtrCAC != null && !(enteredValue > int.Parse(wall.RwCtrCAC));
            }

            if (RwCeiling && !string.IsNullOrEmpty(RwCeilingValue))
            {
                int.TryParse(RwCeilingValue, out enteredValue);
                // Ceilings use the opposite direction: they pass when their value is at most the
                // entry, e.g. entering 55 keeps LnwCICAC "50" and drops "60". RwCeiling reads
                // LnwCICAC and RwCtrCeiling reads LnwCI.
                lnwCICAC = wall.LnwCICAC != null && !(enteredValue < int.Parse(wall.LnwCICAC));
            }
            if (RwCtrCeiling && !string.IsNullOrEmpty(RwCeilingValue))
            {
                int.TryParse(RwCeilingValue, out enteredValue);
                lnwCI = wall.LnwCI != null && !(enteredValue < int.Parse(wall.LnwCI));
            }
            // Every requested check must pass. The checks that were not requested are still true.
            return rw && rwCtr && lnwCICAC && lnwCI;
        }

        #endregion

        #region WallCeilingPressure
        /// <summary>
        /// Non-Wall items are rejected. Walls go through ValidateWallHeightSpanAndPressure.
        /// </summary>
        private void FilterByWallCeilingPressure(object sender, FilterEventArgs e)
        {
            var wall = e.Item as Wall;
            if (wall == null)
            {
                e.Accepted = false;
                return;
            }
            if (!ValidateWallHeightSpanAndPressure(wall))
            {
                e.Accepted = false;
            }
        }

        /// <summary>
        /// One handler serves pressure, span and both spacing checkboxes, so all four flags are set
        /// together.
        /// </summary>
        public void AddWallCeilingPressureFilter()
        {
            // Only the first two of the four flags are tested, since all four are set together on
            // attach.
            if (CanRemoveWallCeilingPressureFilter || CanRemoveWallHeightCeilingSpanFilter)
            {
                DataSource.Filter -= FilterByWallCeilingPressure;
                DataSource.Filter += FilterByWallCeilingPressure;
            }
            else
            {
                DataSource.Filter += FilterByWallCeilingPressure;
                CanRemoveWallCeilingPressureFilter = true;
                CanRemoveWallHeightCeilingSpanFilter = true;
                CanRemoveShowMaxStudSpacingOnlyFilter = true;
                CanRemoveShowMinStudSpacingOnlyFilter = true;
            }
        }

        private bool ValidateWallHeightSpanAndPressure(Wall wall)
        {
            // If filter is off, yield all walls
            if (!Filters["HeightSpan"] && !Filters["Pressure"] && !Filters["Spacing"] && !Filters["BMT"])
            {
                return true;
            }

            // Without a selected pressure, every wall is rejected.
            if (SelectedWallCeilingPressure != null)
            {
                // Normalises the label to a case key, so "0.25kPa" becomes "025kpa".
                var pressureToValidate = SelectedWallCeilingPressure.Value.ToLower().Replace(".", "");
                string hi = null;
                string lo = null;
                // Check if we actually need to compare anything
                if (string.IsNullOrEmpty(WallHeightCeilingSpan))
                {
                    // With no span entered, only walls whose BlankOr2 parses to 1 pass.
                    var blankOr2 = 0;
                    int.TryParse(wall.BlankOr2, out blankOr2);
                    return blankOr2 == 1;
                }

                // The two spacing checkboxes choose the column set: neither uses InNoTick, max
                // only InMxSp, min only InMnT, both WallH. Any other pressure label leaves lo and
                // hi null and the wall is rejected.
                if (!ShowMaxStudSpacingOnly && !ShowMinStudSpacingOnly)
                {
                    switch (pressureToValidate)
                    {
                        case "000kpa":
                            lo = wall.InNoTick000Lo;
                            hi = wall.InNoTick000Hi;
                            break;

                        // Worked case: a selected Value of "0.25kPa" with neither box ticked reads
                        // InNoTick025Lo and InNoTick025Hi.
                        case "025kpa":
                            lo = wall.InNoTick025Lo;
                            hi = wall.InNoTick025Hi;
                            break;

                        case "035kpa":
                            lo = wall.InNoTick035Lo;
                            hi = wall.InNoTick035Hi;
                            break;
                    }
                }

                if (ShowMaxStudSpacingOnly && !ShowMinStudSpacingOnly)
                {
                    switch (pressureToValidate)
                    {
                        case "000kpa":
                            lo = wall.InMxSp000Lo;
                            hi = wall.InMxSp000Hi;
                            break;

                        case "025kpa":
                            lo = wall.InMxSp025Lo;
                            hi = wall.InMxSp025Hi;
                            break;

                        case "035kpa":
                            lo = wall.InMxSp035Lo;
                            hi = wall.InMxSp035Hi;
                            break;
                    }
                }

                if (!ShowMaxStudSpacingOnly && ShowMinStudSpacingOnly)
                {
                    switch (pressureToValidate)
                    {
                        case "000kpa":
                            lo = wall.InMnT000Lo;
                            hi = wall.InMnT000Hi;
                            break;

                        case "025kpa":
                            lo = wall.InMnT025Lo;
                            hi = wall.InMnT025Hi;
                            break;

                        case "035kpa":
                            lo = wall.InMnT035Lo;
                            hi = wall.InMnT035Hi;
                            break;
                    }
                }

                if (ShowMaxStudSpacingOnly && ShowMinStudSpacingOnly)
                {
                    switch (pressureToValidate)
                    {
                        case "000kpa":
                            lo = wall.WallH000Lo;
                            hi = wall.WallH000Hi;
                            break;

                        case "025kpa":
                            lo = wall.WallH025Lo;
                            hi = wall.WallH025Hi;
                            break;

                        case "035kpa":
                            lo = wall.WallH035Lo;
                            hi = wall.WallH035Hi;
                            break;
                    }
                }

                // If either bound is missing for the chosen pressure and column set, the wall is
                // rejected.
                if (!string.IsNullOrEmpty(lo) && !string.IsNullOrEmpty(hi))
                {
                    // Thousands separators are dropped and the range is inclusive, so a span of
                    // "3000" with lo "2,400" and hi "3,600" passes. The span must be integer text,
                    // or int.Parse throws.
                    var loInt = int.Parse(lo != "0" ? lo.Replace(",", "") : lo);
                    var hiInt = int.Parse(hi.Replace(",", ""));
                    // Both ends are inclusive: with lo 2400 and hi 3600, spans of 2400 and 3600
                    // pass and 3601 does not.
                    if (int.Parse(WallHeightCeilingSpan) >= loInt && int.Parse(WallHeightCeilingSpan) <= hiInt)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        #endregion

        #region MaxSystemTileWidth
        private void FilterByMaxSystemTileWidth(object sender, FilterEventArgs e)
        {
            // An empty entry keeps every wall. A non-numeric entry becomes 0 and so rejects every
            // wall with a positive width.
            if (string.IsNullOrEmpty(MaxSystemTileWidth))
            {
                return;
            }

            // The entry is parsed before the flag check, once per item.
            var wall = e.Item as Wall;
            int maxSystemTileWidth;
            int.TryParse(MaxSystemTileWidth, out maxSystemTileWidth);

            if (!Filters["Width"])
            {
                // With the "Width" flag off, this handler sets Accepted to true rather than
                // leaving it as it was.
                e.Accepted = true;
                return;
            }
            // While the flag is on, a wall without Width is dropped.
            if (wall == null || wall.Width == null)
            {
                e.Accepted = false;
                return;
            }

            // Width may carry thousands separators: "1,200" is read as 1200 and rejected for an
            // entry of 600.
            if (double.Parse(wall.Width.Replace(",", "")) > maxSystemTileWidth)
            {
                e.Accepted = false;
            }
        }

        public void AddMaxSystemTileWidth()
        {
            if (CanRemoveMaxSystemTileWidthFilter)
            {
                DataSource.Filter -= FilterByMaxSystemTileWidth;
                DataSource.Filter += FilterByMaxSystemTileWidth;
            }
            else
            {
                DataSource.Filter += FilterByMaxSystemTileWidth;
                CanRemoveMaxSystemTileWidthFilter = true;
            }
        }

        #endregion

        #region MaxTileLength
        private void FilterByMaxTileLength(object sender, FilterEventArgs e)
        {
            // An empty entry keeps every wall. A non-numeric entry becomes 0.
            if (string.IsNullOrEmpty(MaxTileLength))
            {
                return;
            }

            var wall = e.Item as Wall;
            int maxTileLength;
            int.TryParse(MaxTileLength, out maxTileLength);

            // With "Length" off, this handler sets Accepted to true.
            if (!Filters["Length"])
            {
                e.Accepted = true;
                return;
            }
            // A wall without TileL is rejected while the filter is on.
            if (wall == null || wall.TileL == null)
            {
                e.Accepted = false;
                return;
            }

            // TileL is compared as a number. A wall equal to the entry is kept, for example 2400
            // against an entry of 2400.
            if (wall.TileL > maxTileLength)
            {
                e.Accepted = false;
            }
        }

        public void AddMaxTileLength()
        {
            if (CanRemoveMaxTileLengthFilter)
            {
                DataSource.Filter -= FilterByMaxTileLength;
                DataSource.Filter += FilterByMaxTileLength;
            }
            else
            {
                DataSource.Filter += FilterByMaxTileLength;
                CanRemoveMaxTileLengthFilter = true;
            }
        }

        #endregion

        #region StudWidth
        private void FilterByStudWidth(object sender, FilterEventArgs e)
        {
            var wall = e.Item as Wall;

            // With "StudWidth" off, every item is set accepted. While it is on, a missing
            // selection rejects every wall.
            if (!Filters["StudWidth"])
            {
                e.Accepted = true;
                return;
            }
            if (wall == null || SelectedStudWidth == null)
            {
                e.Accepted = false;
                return;
            }
            // Substring match on the selected item's Value, not equality.
            if (!SelectedStudWidth.Value.Contains(wall.SimplifiedStudWidth))
            {
                e.Accepted = false;
            }
        }

        public void AddStudWidthFilter()
        {
            if (CanRemoveStudWidthFilter)
            {
                DataSource.Filter -= FilterByStudWidth;
                DataSource.Filter += FilterByStudWidth;
            }
            else
            {
                DataSource.Filter += FilterByStudWidth;
                CanRemoveStudWidthFilter = true;
            }
        }

        #endregion

        #region FramingConfiguration
        private void FilterByFramingConfiguration(object sender, FilterEventArgs e)
        {
            var wall = e.Item as Wall;

            // The "FramingConfiguration" flag switches this check. When it is off, items are set
            // accepted.
            if (!Filters["FramingConfiguration"])
            {
                e.Accepted = true;
                return;
            }
            // While the flag is on, a wall with no framing text, or a missing selection, is
            // rejected.
            if (wall == null || string.IsNullOrEmpty(wall.FramingConfiguration) || SelectedFramingConfiguration == null)
            {
                e.Accepted = false;
                return;
            }
            // Exact match, unlike the list filters that test Contains.
            if (!SelectedFramingConfiguration.Value.Equals(wall.FramingConfiguration))
            {
                e.Accepted = false;
            }
        }

        public void AddFramingConfigurationFilter()
        {
            if (CanRemoveFramingConfigurationFilter)
            {
                DataSource.Filter -= FilterByFramingConfiguration;
                DataSource.Filter += FilterByFramingConfiguration;
            }
            else
            {
                DataSource.Filter += FilterByFramingConfiguration;
                CanRemoveFramingConfigurationFilter = true;
            }
        }

        #endregion

        #region MasonaryType

        private void FilterByMasonaryType(object sender, FilterEventArgs e)
        {
            var wall = e.Item as Wall;

            // The masonry check runs only while "Masonry" is on.
            if (!Filters["Masonry"])
            {
                e.Accepted = true;
                return;
            }
            if (wall == null || SelectedMasonaryType == null)
            {
                e.Accepted = false;
                return;
            }
            // Passes when the selected Value contains the wall's MasonryType text, so a Value of
            // "A, B" keeps walls of type "A".
            if (!SelectedMasonaryType.Value.Contains(wall.MasonryType))
            {
                e.Accepted = false;
            }
        }

        public void AddMasonaryTypeFilter()
        {
            if (CanRemoveMasonryTypeFilter)
            {
                DataSource.Filter -= FilterByMasonaryType;
                DataSource.Filter += FilterByMasonaryType;
            }
            else
            {
                DataSource.Filter += FilterByMasonaryType;
                CanRemoveMasonryTypeFilter = true;
            }
        }

        #endregion

        #region ColumnType

        private void FilterByColumnType(object sender, FilterEventArgs e)
        {
            var wall = e.Item as Wall;

            // Switched by the "Column" flag.
            if (!Filters["Column"])
            {
                e.Accepted = true;
                return;
            }
            if (wall == null || SelectedColumnType == null)
            {
                e.Accepted = false;
                return;
            }
            // Substring test of the wall's ColumnType inside the selected Value, as for masonry.
            if (!SelectedColumnType.Value.Contains(wall.ColumnType))
            {
                e.Accepted = false;
            }
        }

        public void AddColumnTypeFilter()
        {
            if (CanRemoveColumnTypeFilter)
            {
                DataSource.Filter -= FilterByColumnType;
                DataSource.Filter += FilterByColumnType;
            }
            else
            {
                DataSource.Filter += FilterByColumnType;
                CanRemoveColumnTypeFilter = true;
            }
        }

        #endregion

        #region FixingType

        /// <summary>
        /// Same attach rule, recorded in CanRemoveFixingTypeFilter.
        /// </summary>
        public void AddFixingTypeFilter()
        {
            if (CanRemoveFixingTypeFilter)
            {
                DataSource.Filter -= FilterByFixingType;
                DataSource.Filter += FilterByFixingType;
            }
            else
            {
                DataSource.Filter += FilterByFixingType;
                CanRemoveFixingTypeFilter = true;
            }
        }

        private void FilterByFixingType(object sender, FilterEventArgs e)
        {
            var wall = e.Item as Wall;
            // Switched by the "Fixing" flag.
            if (!Filters["Fixing"])
            {
                e.Accepted = true;
                return;
            }

            // A wall with an empty FixingType is rejected before the substring test.
            if (wall == null || string.IsNullOrEmpty(wall.FixingType) || SelectedFixingType == null)
            {
                e.Accepted = false;
                return;
            }

            if (!SelectedFixingType.Value.Contains(wall.FixingType))
            {
                e.Accepted = false;
            }
        }
        #endregion

        #region FlooringType

        private void FilterByFlooringType(object sender, FilterEventArgs e)
        {
            var wall = e.Item as Wall;

            // Flooring type follows the "AcousticI2" flag; it has no flag of its own.
            if (!Filters["AcousticI2"])
            {
                e.Accepted = true;
                return;
            }

            // While the flag is on, an empty FlooringType or a missing selection rejects the wall.
            if (wall == null || string.IsNullOrEmpty(wall.FlooringType) || SelectedFlooringType == null)
            {
                e.Accepted = false;
                return;
            }

            if (!SelectedFlooringType.Value.Contains(wall.FlooringType))
            {
                e.Accepted = false;
            }
        }

        public void AddFlooringTypeFilter()
        {
            if (CanRemoveFlooringTypeFilter)
            {
                DataSource.Filter -= FilterByFlooringType;
                DataSource.Filter += FilterByFlooringType;
            }
            else
            {
                DataSource.Filter += FilterByFlooringType;
                CanRemoveFlooringTypeFilter = true;
            }
        }

        #endregion

        #region EdgeProfileFilter
        /// <summary>
        /// Attaches FilterByEdgeProfile and records it in CanRemoveEdgeProfileFilter.
        /// </summary>
        public void AddEdgeProfileFilter()
        {
            if (CanRemoveEdgeProfileFilter)
            {
                DataSource.Filter -= FilterByEdgeProfile;
                DataSource.Filter += FilterByEdgeProfile;
            }
            else
            {
                DataSource.Filter += FilterByEdgeProfile;
                CanRemoveEdgeProfileFilter = true;
            }
        }
        private void FilterByEdgeProfile(object sender, FilterEventArgs e)
        {
            var wall = e.Item as Wall;
            if (wall == null)
            {
                e.Accepted = false;
                return;
            }
            // Exact ordinal match, with no Filters flag checked. The handler reads
            // SelectedEdgeProfile without a null check, so it must be detached before the
            // selection becomes null, as RemoveEdgeProfileFilter does.
            if (!SelectedEdgeProfile.Value.Equals(wall.EdgeP, StringComparison.Ordinal))
            {
                e.Accepted = false;
            }
        }
        #endregion

        #region AcousticsFilter

       /// <summary>
       /// Same attach rule, for FilterByNRC.
       /// </summary>
       public void AddNRCFilter()
        {
            if (CanRemoveNRCFilter)
            {
                DataSource.Filter -= FilterByNRC;
                DataSource.Filter += FilterByNRC;
            }
            else
            {
                DataSource.Filter += FilterByNRC;
                CanRemoveNRCFilter = true;
            }
        }
        private void FilterByNRC(object sender, FilterEventArgs e)
        {
            if (string.IsNullOrEmpty(NRC))
            {
                return;
            }
            var wall = e.Item as Wall;

            // The value comes from the Properties dictionary under "RwNRC" and stays null if the
            // key is absent.
            wall.Properties.TryGetValue("RwNRC", out string wallNrc);

            // A whitespace-only entry gets past the empty check above but is rejected here, so it
            // drops every wall.
            if (wall == null || wallNrc == null || string.IsNullOrWhiteSpace(NRC))
            {
                e.Accepted = false;
                return;
            }
            // Passes when the wall's "RwNRC" property is at least the entry, compared as decimals:
            // an entry of "0.7" keeps "0.75". Both must parse.
            if (decimal.Parse(wallNrc) < decimal.Parse(NRC))
            {
                e.Accepted = false;
            }

        }

        public void AddCACFilter()
        {
            if (CanRemoveCACFilter)
            {
                DataSource.Filter -= FilterByCAC;
                DataSource.Filter += FilterByCAC;
            }
            else
            {
                DataSource.Filter += FilterByCAC;
                CanRemoveCACFilter = true;
            }
        }

        private void FilterByCAC(object sender, FilterEventArgs e)
        {
            if (string.IsNullOrEmpty(CAC))
            {
                return;
            }
            var wall = e.Item as Wall;

            // Read from Properties under "LnwCICAC". A missing key leaves null, and the wall is
            // dropped.
            wall.Properties.TryGetValue("LnwCICAC", out string wallCac);

            if (wall == null || wallCac == null)
            {
                e.Accepted = false;
                return;
            }
            // Integer comparison against the wall's "LnwCICAC" property; walls at or above the
            // entry pass.
            if (int.Parse(wallCac) < int.Parse(CAC))
            {
                e.Accepted = false;
            }
        }

        public void AddLRRatingFilter()
        {
            if (CanRemoveLRRatingFilter)
            {
                DataSource.Filter -= FilterByLRRating;
                DataSource.Filter += FilterByLRRating;
            }
            else
            {
                DataSource.Filter += FilterByLRRating;
                CanRemoveLRRatingFilter = true;
            }
        }

        private void FilterByLRRating(object sender, FilterEventArgs e)
        {
            if (string.IsNullOrEmpty(LRRating))
            {
                return;
            }

            var wall = e.Item as Wall;

            // Read from Properties under "LR_Rating".
            wall.Properties.TryGetValue("LR_Rating", out string wallLrRating);

            // "n/a" in any case counts as no rating and is rejected.
            if (wall == null || wallLrRating == null || wallLrRating.ToLower().Equals("n/a"))
            {
                e.Accepted = false;
                return;
            }
            // Decimal comparison: an entry of "3.5" keeps "3.5" and "4" and drops "3".
            if (decimal.Parse(wallLrRating) < decimal.Parse(LRRating))
            {
                e.Accepted = false;
            }
        }

        public void AddRecycledContentFilter()
        {
            if (CanRemoveRecycledContentFilter)
            {
                DataSource.Filter -= FilterByRecycledContent;
                DataSource.Filter += FilterByRecycledContent;
            }
            else
            {
                DataSource.Filter += FilterByRecycledContent;
                CanRemoveRecycledContentFilter = true;
            }
        }
        private void FilterByRecycledContent(object sender, FilterEventArgs e)
        {
            if (string.IsNullOrEmpty(RecycledContent))
            {
                return;
            }
            var wall = e.Item as Wall;

            // A missing key leaves null, and the wall is dropped while an entry is set.
            wall.Properties.TryGetValue("Recycle-filter", out string wallRecycledContent);

            if (wall == null || wallRecycledContent == null)
            {
                e.Accepted = false;
                return;
            }
            // Read from the "Recycle-filter" property; walls at or above the entry pass.
            if (decimal.Parse(wallRecycledContent) < decimal.Parse(RecycledContent))
            {
                e.Accepted = false;
            }

        }
        #endregion

        #region SystemNumberFilter

        /// <summary>
        /// Private, and called only from ApplyFilter(FilterField.SystemNumber).
        /// </summary>
        private void AddSystemNumberFilter()
        {
            if (CanRemoveSystemNumberFilter)
            {
                DataSource.Filter -= FilterBySystemNumber;
                DataSource.Filter += FilterBySystemNumber;
            }
            else
            {
                DataSource.Filter += FilterBySystemNumber;
                CanRemoveSystemNumberFilter = true;
            }
        }

        private void FilterBySystemNumber(object sender, FilterEventArgs e)
        {
            // An empty search keeps every wall.
            if (string.IsNullOrEmpty(SystemNumber))
            {
                return;
            }
            var wall = e.Item as Wall;
            var refName = wall.Ref;

            if (wall == null || string.IsNullOrEmpty(refName))
            {
                e.Accepted = false;
                return;
            }
            // Case-insensitive substring of Ref, so part of a system number is enough.
            if (!refName.ToLower().Contains(SystemNumber.ToLower()))
            {
                e.Accepted = false;
            }
        }
        #endregion

        #region MaterialFilter

        /// <summary>
        /// Private. It is reached through ApplyFilter(FilterField.Material) from the slot and
        /// include/exclude setters.
        /// </summary>
        private void AddMaterialFilter()
        {
            if (CanRemoveMaterialFilter)
            {
                DataSource.Filter -= FilterByMaterial;
                DataSource.Filter += FilterByMaterial;
            }
            else
            {
                DataSource.Filter += FilterByMaterial;
                CanRemoveMaterialFilter = true;
            }
        }

        /// <summary>
        /// With neither type selected, both flags keep their values.
        /// </summary>
        public void UpdateCeilingAndWallTypeForMainTab() { 
            if(SelectedWallType != null)
            {
                IsCeilingType = false;
                IsWallType = true;
            }
            // Ceiling is checked second, so when both selections are set the ceiling type wins.
            if (SelectedCeilingType != null)
            {
                IsCeilingType = true;
                IsWallType = false;
            }
        }

        /// <summary>
        /// Reached through UpdateTypeForCombinedGridCommand. It sets the pair so that exactly one
        /// flag is true.
        /// </summary>
        public void UpdateCeilingAndWallTypeForCombinedGrid(bool isForCeiling)
        {
            if (isForCeiling)
            {
                IsCeilingType = true;
                IsWallType = false;
            }
            else
            {             
                IsCeilingType = false;
                IsWallType = true;
            }
        }

        private void FilterByMaterial(object sender, FilterEventArgs e)
        {
            // With all three slots empty, every wall is kept.
            if (string.IsNullOrEmpty(SelectedMaterialFilter1) && string.IsNullOrEmpty(SelectedMaterialFilter2) && string.IsNullOrEmpty(SelectedMaterialFilter3))
            {
                return;
            }

            var wall = e.Item as Wall;
            // Products holds the wall's product strings that the slots are matched against.
            var materials = wall.Products;

            // With no products and every slot excluding, nothing can fail, so the wall is kept
            // early.
            if (!materials.Any() && !MaterialFilter1IsAdd && !MaterialFilter2IsAdd && !MaterialFilter3IsAdd)
            {
                return;
            }

            // Each slot is evaluated with its own include/exclude flag. An unused slot returns
            // true.
            var containsMaterial1 = ContainsMaterial(materials, SelectedMaterialFilter1, MaterialFilter1IsAdd);
            var containsMaterial2 = ContainsMaterial(materials, SelectedMaterialFilter2, MaterialFilter2IsAdd);
            var containsMaterial3 = ContainsMaterial(materials, SelectedMaterialFilter3, MaterialFilter3IsAdd);

            // Slots combine with AND: each non-empty slot must pass.
            if (!containsMaterial1 || !containsMaterial2 || !containsMaterial3)
            {
                e.Accepted = false;
            }
        }

        /// <summary>
        /// A blank slot always passes. Include passes when any product contains the slot's mapped
        /// text (case-insensitive); exclude passes when none does. The selected name must be a key
        /// of Globals.AvailableMaterials.
        /// </summary>
        private bool ContainsMaterial(IList<string> materials, string selectedMaterialFilter, bool materialFilterIsAdd)
        {
            if (string.IsNullOrEmpty(selectedMaterialFilter))
            {
                return true;
            }

            // Worked case: include with mapped text "steel" passes a wall whose products include
            // "Steel stud", because both sides are lower-cased.
            if (materialFilterIsAdd && materials.Where(x => x.ToLower().Contains(Globals.AvailableMaterials[selectedMaterialFilter].ToLower())).Any())
            {
                return true;
            }

            // Exclude passes only when no product contains the mapped text.
            if (!materialFilterIsAdd && !materials.Where(x => x.ToLower().Contains(Globals.AvailableMaterials[selectedMaterialFilter].ToLower())).Any())
            {
                return true;
            }

            return false;
        }

        #endregion

        #endregion

        #region Reset Methods

        /// <summary>
        /// The steps run in order: radios before values, direct field writes for the pressure
        /// group, the type re-raise, then the remaining lists, the checkbox state and, last, the
        /// reset flag.
        /// </summary>
        public void ResetFilters()
        {
            // Detaches the fire handler and nulls the selection, whose setter passes None to
            // ApplyFilter.
            RemoveFireResistanceLevelFilter();
            RemoveMaxSystemTileWidthFilter();
            RemoveMaxTileLengthFilter();
            // The wall radios are cleared before the wall value, so when RwWallValue is emptied
            // its setter finds both radios off and attaches nothing.
            RemoveRwWallFilter();
            RemoveRwCtrWallFilter();
            RemoveRwWallValueFilter();
            RemoveRwCeilingFilter();
            RemoveRwCtrCeilingFilter();
            RemoveRwCeilingValueFilter();
            RemoveStudWidthFilter();
            RemoveFramingConfigurationFilter();
            RemoveFlooringTypeFilter();
            // All four calls remove the same pressure handler; after the first, it is no longer
            // attached.
            RemoveWallCeilingPressureFilter();
            RemoveWallHeightCeilingSpanFilter();
            RemoveShowMaxStudSpacingOnlyFilter();
            RemoveShowMinStudSpacingOnlyFilter();
            // The pressure-group removers write backing fields directly, because their setters
            // would call ApplyFilter and attach the handler again. The bound controls are notified
            // here instead.
            RaisePropertyChanged(() => SelectedWallCeilingPressure);
            RaisePropertyChanged(() => WallHeightCeilingSpan);
            RaisePropertyChanged(() => ShowMaxStudSpacingOnly);
            RaisePropertyChanged(() => ShowMinStudSpacingOnly);
            // When called from the type-change handler, WallCeilingTypeReset is true and the type
            // properties are left alone. From the reset command it is false, so re-raising the
            // selected type runs MainViewModel_PropertyChanged again, which reloads that type's
            // walls and restores its ActiveFilters.
            if (!WallCeilingTypeReset)
            {
                if (SelectedCeilingType != null)
                {
                    RaisePropertyChanged(() => SelectedCeilingType);
                }
                if (SelectedWallType != null)
                {
                    RaisePropertyChanged(() => SelectedWallType);
                }
            }
            // Each list selection is set to null through its property, which passes None to
            // ApplyFilter.
            RemoveMasonryTypeFilter();
            RemoveColumnTypeFilter();
            RemoveFixingTypeFilter();
            RemoveEdgeProfileFilter();
            RemoveNRCFilter();
            RemoveCACFilter();
            RemoveLRRatingFilter();
            RemoveRecycledContent();
            RemoveSystemNumberFilter();
            RemoveMaterialFilter();
            // Called with the default argument, so the checkbox column is recomputed and the
            // acoustic radios are refreshed on the UI thread.
            ClearFilters();
            // This is cleared last so the next manual reset re-raises the type properties.
            WallCeilingTypeReset = false;
        }

        /// <summary>
        /// Each Remove method detaches first, then resets its value through the property, then
        /// clears its flag.
        /// </summary>
        private void RemoveRwWallValueFilter()
        {
            DataSource.Filter -= FilterByAcousticRating;
            RwWallValue = "";
            CanRemoveRwWallValueFilter = false;
        }

        private void RemoveRwCtrWallFilter()
        {
            DataSource.Filter -= FilterByAcousticRating;
            RwCtrWall = false;
            CanRemoveRwCtrWallFilter = false;
        }

        private void RemoveRwWallFilter()
        {
            DataSource.Filter -= FilterByAcousticRating;
            RwWall = false;
            CanRemoveRwWallFilter = false;
        }

        private void RemoveRwCeilingValueFilter()
        {
            DataSource.Filter -= FilterByAcousticRating;
            RwCeilingValue = "";
            CanRemoveRwCeilingValueFilter = false;
        }

        private void RemoveRwCtrCeilingFilter()
        {
            DataSource.Filter -= FilterByAcousticRating;
            RwCtrCeiling = false;
            CanRemoveRwCtrCeilingFilter = false;
        }

        private void RemoveRwCeilingFilter()
        {
            DataSource.Filter -= FilterByAcousticRating;
            RwCeiling = false;
            CanRemoveRwCeilingFilter = false;
        }

        public void RemoveFireResistanceLevelFilter()
        {
            // Detached before the selection is nulled, since the validator reads
            // SelectedFireRatingLevel.Rank.
            DataSource.Filter -= FilterByFireResistanceLevel;
            // The nested set raises SelectedFireRatingLevel and passes None.
            SelectedFireRatingLevel = null;
            CanRemoveFireResistanceLevelFilter = false;

        }

        public void RemoveMaxSystemTileWidthFilter()
        {
            DataSource.Filter -= FilterByMaxSystemTileWidth;
            MaxSystemTileWidth = "";
            CanRemoveMaxSystemTileWidthFilter = false;
        }

        public void RemoveWallCeilingPressureFilter()
        {
            DataSource.Filter -= FilterByWallCeilingPressure;
            // The default pressure goes into the field, not the property, so no filter is
            // reattached. ResetFilters raises the change for the bindings.
            _selectedWallCeilingPressure = WallHeightCeilingPressure.FirstOrDefault(p => p.Item == "0.25kPa");
            CanRemoveWallCeilingPressureFilter = false;
        }

        /// <summary>
        /// Writes the field directly, for the same reason as the pressure remover. ResetFilters
        /// raises WallHeightCeilingSpan afterwards.
        /// </summary>
        public void RemoveWallHeightCeilingSpanFilter()
        {
            DataSource.Filter -= FilterByWallCeilingPressure;
            _wallHeightCeilingSpan = "";
            CanRemoveWallHeightCeilingSpanFilter = false;
        }

        public void RemoveShowMaxStudSpacingOnlyFilter()
        {
            DataSource.Filter -= FilterByWallCeilingPressure;
            _showMaxStudSpacingOnly = false;
            CanRemoveShowMaxStudSpacingOnlyFilter = false;
        }

        public void RemoveShowMinStudSpacingOnlyFilter()
        {
            DataSource.Filter -= FilterByWallCeilingPressure;
            _showMinStudSpacingOnly = false;
            CanRemoveShowMinStudSpacingOnlyFilter = false;
        }

        public void RemoveMaxTileLengthFilter()
        {
            DataSource.Filter -= FilterByMaxTileLength;
            MaxTileLength = "";
            CanRemoveMaxTileLengthFilter = false;
        }

        public void RemoveStudWidthFilter()
        {
            DataSource.Filter -= FilterByStudWidth;
            // A change to null makes the setter raise and pass None.
            SelectedStudWidth = null;
            CanRemoveStudWidthFilter = false;
        }

        public void RemoveFramingConfigurationFilter()
        {
            DataSource.Filter -= FilterByFramingConfiguration;
            SelectedFramingConfiguration = null;
            CanRemoveFramingConfigurationFilter = false;
        }

        public void RemoveMasonryTypeFilter()
        {
            DataSource.Filter -= FilterByMasonaryType;
            SelectedMasonaryType = null;
            CanRemoveMasonryTypeFilter = false;
        }

        public void RemoveColumnTypeFilter()
        {
            DataSource.Filter -= FilterByColumnType;
            SelectedColumnType = null;
            CanRemoveColumnTypeFilter = false;
        }

        public void RemoveFixingTypeFilter()
        {
            DataSource.Filter -= FilterByFixingType;
            SelectedFixingType = null;
            CanRemoveFixingTypeFilter = false;
        }

        public void RemoveFlooringTypeFilter()
        {
            DataSource.Filter -= FilterByFlooringType;
            SelectedFlooringType = null;
            CanRemoveFlooringTypeFilter = false;
        }

        public void RemoveEdgeProfileFilter()
        {
            DataSource.Filter -= FilterByEdgeProfile;
            SelectedEdgeProfile = null;
            CanRemoveEdgeProfileFilter = false;
        }

        public void RemoveNRCFilter()
        {
            DataSource.Filter -= FilterByNRC;
            NRC = string.Empty;
            CanRemoveNRCFilter = false;
        }

        public void RemoveCACFilter()
        {
            DataSource.Filter -= FilterByCAC;
            CAC = string.Empty;
            CanRemoveCACFilter = false;
        }

        public void RemoveLRRatingFilter()
        {
            DataSource.Filter -= FilterByLRRating;
            LRRating = string.Empty;
            CanRemoveLRRatingFilter = false;
        }

        public void RemoveRecycledContent()
        {
            DataSource.Filter -= FilterByRecycledContent;
            RecycledContent = string.Empty;
            CanRemoveRecycledContentFilter = false;
        }

        public void RemoveSystemNumberFilter()
        {
            DataSource.Filter -= FilterBySystemNumber;
            SystemNumber = string.Empty;
            CanRemoveSystemNumberFilter = false;
        }

        /// <summary>
        /// The slots are cleared before the include flags are reset, and each of the six property
        /// sets goes through ApplyFilter.
        /// </summary>
        public void RemoveMaterialFilter()
        {
            DataSource.Filter -= FilterByMaterial;
            SelectedMaterialFilter1 = null;
            SelectedMaterialFilter2 = null;
            SelectedMaterialFilter3 = null;
            MaterialFilter1IsAdd = true;
            MaterialFilter2IsAdd = true;
            MaterialFilter3IsAdd = true;
            CanRemoveMaterialFilter = false;
        }
        #endregion

        #region Wall Advantages

        /// <summary>
        /// Set by SetTypeSelectedInGrid from the grid a row came from, and read by
        /// SaveToFolderSelection.
        /// </summary>
        public bool IsContextCeiling { get; set; }
        /// <summary>
        /// True for rows from the generic grid. SaveToFolderSelection then uses IsCeilingType
        /// instead of IsContextCeiling.
        /// </summary>
        public bool IsGeneric { get; set; }

        #endregion
        #region Private MVVM Methods

        private void InitializeCommands()
        {
            ResetFiltersCommand = new RelayCommand(ResetFilters);
        }

        private void Load()
        {
            // The types load asynchronously through ServiceDispatcher; the remaining lists load
            // synchronously.
            ServiceDispatcher.InvokeAsync(delegate { WallTypes = _wallService.GetWallTypes(); });
            ServiceDispatcher.InvokeAsync(delegate { CeilingTypes = _wallService.GetCeilingTypes(); });

            // A placeholder is prepended to each list so its first entry means "no filter". Union
            // also drops duplicate entries.
            FireRatingLevel = new FireRating[] { new NullFireRating() }.Union(_filterService.GetFireRating());
            // The pressure list gets no placeholder, so the drop-down offers only real pressures.
            WallHeightCeilingPressure = _filterService.GetWallHeightCeilingPressure();
            MasonaryType = new MasColFixItem[] { new NullMasColFixItem() }.Union(_filterService.GetMasonaryType());
            ColumnType = new MasColFixItem[] { new NullMasColFixItem() }.Union(_filterService.GetColumnType());
            FixingType = new MasColFixItem[] { new NullMasColFixItem() }.Union(_filterService.GetFixingType());
            EdgeProfile = new MasColFixItem[] { new NullMasColFixItem() }.Union(_filterService.GetEdgeProfile());
            // Building classes get the same placeholder as the other lists.
            BCABuildingClasses = new MasColFixItem[] { new NullMasColFixItem() }.Union(_filterService.GetBcaBuildingClass());
            StudWidth = new MasColFixItem[] { new NullMasColFixItem() }.Union(_filterService.GetStudWidth());
            FramingConfiguration = new MasColFixItem[] { new NullMasColFixItem() }.Union(_filterService.GetFramingConfiguration());
            FlooringType = new MasColFixItem[] { new NullMasColFixItem() }.Union(_filterService.GetFlooringType());
            // Subscribed here so later type selections run MainViewModel_PropertyChanged.
            PropertyChanged += MainViewModel_PropertyChanged;
            // "" is the first material, which the SelectedMaterialFilter setters read as "no
            // material".
            Materials = new List<string>() { "" };
            // Union keeps "" first and adds each key not already present.
            Materials = Materials.Union(Globals.AvailableMaterials.Keys);

            // Solution rows are read once here and reused by every wizard run.
            _solutionsParsedFromDb = ExcelHelper.ExtractExcel();

            // Folders are loaded and turned into the tree before the help window can open.
            InitializeFolders();

            if (_settingsService.GetGeneralSettings().ShowHelpOnStartup)
            {
                ShowHelpView();
            }
            // Responses are routed to ReceiveArchicadResponse, which ignores them.
            _archicadCommunicationService.StartArchicadAsync("ARCHICAD", ReceiveArchicadResponse);

        }

        private void ReceiveArchicadResponse(string data)
        {
        }

        /// <summary>
        /// Raises a change on every set, even when the value is unchanged.
        /// </summary>
        private bool _atLeastOneMaterialReplacementMissing = false;

        public bool AtLeastOneMaterialReplacementMissing
        {
            get
            {
                return _atLeastOneMaterialReplacementMissing;
            }
            set
            {
                _atLeastOneMaterialReplacementMissing = value;
                RaisePropertyChanged("AtLeastOneMaterialReplacementMissing");
            }
        }

        /// <summary>
        /// Shows appropriate updates view.
        /// </summary>
        private static void ShowAppropriateUpdatesView()
        {
            // Globals.IsForArchicad chooses between the two updates windows.
            if (Globals.IsForArchicad)
                ShowUpdatesViewArchicad();
            else
                ShowUpdatesView();
        }

        /// <summary>
        /// Opened without blocking. Topmost is set after Show.
        /// </summary>
        private static void ShowUpdatesView()
        {
            var updatesWindow = new UpdatesView();
            updatesWindow.Show();
            updatesWindow.Topmost = true;
        }

        private static void ShowUpdatesViewArchicad()
        {
            var updatesWindow = new UpdatesViewArchicad();
            updatesWindow.Show();
            updatesWindow.Topmost = true;
        }

        /// <summary>
        /// Static, so Load and ShowHelpCommand share it without instance state.
        /// </summary>
        private static void ShowHelpView()
        {
            var helpWindow = new HelpView();
            helpWindow.Show();
            helpWindow.Topmost = true;
        }

        // Change binding dependant properties
        private void MainViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Property.Name takes the name from the expression, so this check follows the property
            // if it is renamed.
            if (e.PropertyName == Property.Name(() => SelectedCeilingType))
            {
                if (SelectedCeilingType != null)
                {
                    // WallCeilingTypeReset is set first so ResetFilters does not re-raise the type
                    // properties and re-enter this handler. ResetFilters runs before Filters is
                    // replaced, so it still reads the previous type's flags. Nulling the wall
                    // selection raises a change that this handler ignores because the value is
                    // null. Walls for the Mark load asynchronously, and their setter clears the
                    // checkbox state again.
                    Execute.OnUIThread(() =>
                    {
                        //it has to be forced on or the filtering will not work
                        WallCeilingTypeReset = true;
                        ResetFilters();
                        SelectedWallType = null;
                        IsCeilingType = true;
                        IsWallType = false;
                        // The lambda reads SelectedCeilingType when the callback runs, not when it
                        // is queued.
                        ServiceDispatcher.InvokeAsync(delegate { Walls = _wallService.GetWalls(SelectedCeilingType.Mark).ToList(); });

                        // Filters is replaced after ResetFilters, so the reset used the previous
                        // type's flags, and handlers read the new flags from here on.
                        Filters = SelectedCeilingType.ActiveFilters;
                        // Attaches the pressure handler at once when the new type has "HeightSpan"
                        // on.
                        FireWallHeightCeilingSpan();
                        // Sets default acoustic radios for the new type, which can attach the
                        // acoustic handler.
                        UpdateAcousticFilters();

                    });
                }
            }
            else if (e.PropertyName == Property.Name(() => SelectedWallType))
            {
                if (SelectedWallType != null)
                {
                    // This is the same sequence as for ceilings, with the roles swapped, and
                    // IsBusy is set while the walls load.
                    Execute.OnUIThread(() =>
                    {
                        //it has to be forced on or the filtering will not work
                        WallCeilingTypeReset = true;
                        ResetFilters();
                        SelectedCeilingType = null;
                        // Only the wall path sets IsBusy; the ceiling path leaves it unchanged.
                        IsBusy = true;
                        IsCeilingType = false;
                        IsWallType = true;
                        // As with ceilings, SelectedWallType is read when the callback runs.
                        ServiceDispatcher.InvokeAsync(delegate { Walls = _wallService.GetWalls(SelectedWallType.Mark).ToList(); });
                        Filters = SelectedWallType.ActiveFilters;
                        FireWallHeightCeilingSpan();
                        UpdateAcousticFilters();

                    });
                }
            }
            // This runs on every property change so that commands whose CanExecute reads
            // SelectedWall refresh their enabled state.
            Execute.OnUIThread(() => UpdateCommands());
        }

        /// <summary>
        /// Set from the ShowExportButton setting in the constructor.
        /// </summary>
        private bool _isExportButtonSettingSelected;
        public bool IsExportButtonSettingSelected
        {
            get { return _isExportButtonSettingSelected; }
            set
            {
                _isExportButtonSettingSelected = value;
                RaisePropertyChanged(() => IsExportButtonSettingSelected);
            }

        }

        /// <summary>
        /// Worked case: with "AcousticR1" on and neither wall radio set, RwWall becomes true, and
        /// its setter attaches FilterByAcousticRating. A missing key reads as false through
        /// TryGetValue.
        /// </summary>
        private void UpdateAcousticFilters()
        {
            if (Filters == null) return;

            Filters.TryGetValue("AcousticR1", out bool rw);
            Filters.TryGetValue("AcousticR2", out bool rwCtr);

            // Wall acoustic options off clears both radios; when they are on and neither radio is
            // chosen, Rw is the default.
            if (!rw && !rwCtr)
            {
                // The chained assignment sets RwCtrWall first and then RwWall. Each setter returns
                // early when the value is already false.
                RwWall = RwCtrWall = false;
            }
            else if (!RwWall && !RwCtrWall)
            {
                RwWall = true;
            }

            Filters.TryGetValue("AcousticI2", out bool rwCeiling);

            // The ceiling radios follow "AcousticI2" the same way, defaulting to RwCeiling.
            if (!rwCeiling)
            {
                RwCeiling = RwCtrCeiling = false;
            }
            else if (!RwCeiling && !RwCtrCeiling)
            {
                RwCeiling = true;
            }
        }

        private void FireWallHeightCeilingSpan()
        {
            // ContainsKey guard: not every type's Filters has "HeightSpan".
            if (Filters.ContainsKey("HeightSpan") && Filters["HeightSpan"])
            {
                AddWallCeilingPressureFilter();
            }
        }

        /// <summary>
        /// The casts require each command to be built as the RelayCommand type named here, as their
        /// getters do.
        /// </summary>
        private void UpdateCommands()
        {
            //Main output
            ((RelayCommand)SaveToFolderSelectionCommand).RaiseCanExecuteChanged();
            ((RelayCommand<object>)SaveToFolderCommand).RaiseCanExecuteChanged();
            ((RelayCommand)DrawCommand).RaiseCanExecuteChanged();

            //Right panel
            ((RelayCommand)ExportFileCommand).RaiseCanExecuteChanged();
        }

        #region SolutionAnswers Props and Commands
        /// <summary>
        /// Commands are created on the first read of their getters, so UpdateCommands, which reads
        /// them, also creates any that are not yet built.
        /// </summary>
        private ICommand _saveToFolderSelectionCommand;
        public ICommand SaveToFolderSelectionCommand
        {
            get { return _saveToFolderSelectionCommand ?? (_saveToFolderSelectionCommand = new RelayCommand(SaveToFolderSelection)); }
        }

        /// <summary>
        /// Runs GetSolutionAnswers with the current class, stories and framing.
        /// </summary>
        private ICommand _populateSolutionAnswers;
        public ICommand PopulateSolutionAnswers
        {
            get { return _populateSolutionAnswers ?? (_populateSolutionAnswers = new RelayCommand(GetSolutionAnswers)); }
        }


        /// <summary>
        /// The step labels are written by the BuildingClass, Stories and Framing setters.
        /// </summary>
        private string _step1Selection;
        public string Step1Selection
        {
            get { return _step1Selection; }
            set
            {
                _step1Selection = value;
                RaisePropertyChanged("Step1Selection");
            }
        }

        private string _step2Selection;
        public string Step2Selection
        {
            get { return _step2Selection; }
            set
            {
                _step2Selection = value;
                RaisePropertyChanged("Step2Selection");
            }
        }

        private string _step3Selection;
        public string Step3Selection
        {
            get { return _step3Selection; }
            set
            {
                _step3Selection = value;
                RaisePropertyChanged("Step3Selection");
            }
        }
        #endregion

        /// <summary>
        /// Title of the first matching solution row, or null when no row matches.
        /// </summary>
        private string _solutionResultsDescription;
        public string SolutionResultsDescription
        {
            get { return _solutionResultsDescription; }
            set
            {
                _solutionResultsDescription = value;
                RaisePropertyChanged("SolutionResultsDescription");
            }
        }

        /// <summary>
        /// Created in InitializeCommands during construction.
        /// </summary>
        public ICommand ResetFiltersCommand { get; private set; }

        /// <summary>
        /// Backing fields for properties declared earlier in the class.
        /// </summary>
        private ICommand _drawCommand;
        private ICommand _exportFileCommand;
        private IEnumerable<Wall> _externalWallRecommended;
        private IEnumerable<Wall> _externalWallEconomical;
        private IEnumerable<Wall> _externalWallHighPerformance;
        private IEnumerable<Wall> _ceilingRecommended;
        private IEnumerable<Wall> _ceilingEconomical;
        private IEnumerable<Wall> _ceilingHighPerformance;
        private IDictionary<string, List<Wall>> _solutionAnswersWalls;
        private IDictionary<string, List<Wall>> _solutionAnswersCeilings;
        private Dictionary<string, bool> _filters;
        private bool _isBusy;
        private IEnumerable<Wall> _foldersWallType;
        private IEnumerable<Wall> _foldersCeilingType;
        private IEnumerable<Wall> _foldersAcousticTilesType;

        /// <summary>
        /// Enabled by CanDraw, which needs a selected wall.
        /// </summary>
        public ICommand DrawCommand
        {
            get { return _drawCommand ?? (_drawCommand = new RelayCommand(Draw, CanDraw)); }
        }

        /// <summary>
        /// Rebuilds the folder grids for SelectedFolderGuid.
        /// </summary>
        private ICommand _refreshDataGrid;
        public ICommand RefreshDataGrid
        {
            get { return _refreshDataGrid ?? (_refreshDataGrid = new RelayCommand(SetFoldersDataGrid)); }
        }

        private ICommand _saveToFolderCommand;
        private ICommand _updateTypeForCombinedGridCommand;
        private ICommand _showHelpCommand;

        /// <summary>
        /// Takes the grid type as its parameter, which SaveToFolder passes to
        /// SetTypeSelectedInGrid.
        /// </summary>
        public ICommand SaveToFolderCommand
        {
            get { return _saveToFolderCommand ?? (_saveToFolderCommand = new RelayCommand<object>(SaveToFolder, CanSaveToFolder)); }
        }

        /// <summary>
        /// Bool command: true selects ceiling and false selects wall.
        /// </summary>
        public ICommand UpdateTypeForCombinedGridCommand
        {
            get { return _updateTypeForCombinedGridCommand ?? (_updateTypeForCombinedGridCommand = new RelayCommand<bool>(UpdateCeilingAndWallTypeForCombinedGrid)); }
        }

        public ICommand ShowHelpCommand
        {
            get
            {
                return _showHelpCommand ?? (_showHelpCommand = new RelayCommand(ShowHelpView));
            }
        }

        private bool CanSaveToFolder(object type)
        {
            return SelectedWall != null;
        }

        private bool CanDraw()
        {
            return SelectedWall != null;
        }

        private bool CanSave()
        {
            return SelectedWall != null;
        }

        private bool CanExport()
        {
            return SelectedWall != null;
        }

        /// <summary>
        /// Builds the wall's JSON and queues it for drawing. Analytics are recorded only after
        /// queuing succeeds.
        /// </summary>
        private void Draw()
        {
            // PerformingAction is -1 unless a wall is selected, then 1 for draw (3 for export).
            PerformingAction = -1;
            if (SelectedWall != null)
            {
        

                var trackedEvents = new Dictionary<string, string>();
                // Action code 1 is passed into the JSON transform.
                PerformingAction = 1;
                try
                {
                    _archicadCommunicationService.AddToQueue(_archicadService.TransformWallToArchicadJson(SelectedWall, IsCeilingType, PerformingAction, CustomIndexNumber));
                }
                catch (InvalidOperationException ex)
                {
                    // A wall whose layers can't be read is not drawn.
                    MessageBox.Show(ex.Message);
                    return;
                }
                // The event property is keyed "Draw ", with the wall's Model as its value.
                trackedEvents.Add("Draw ", SelectedWall.Model);
                _analyticsService.TrackEvent("Draw", trackedEvents);
            }
        }

        /// <summary>
        /// Chooses the wall or ceiling naming fields from settings by the element type the wall
        /// service reports. Any type other than Wall gets the ceiling fields.
        /// </summary>
        private CustomTypeName GetWallNameFields(Wall wall)
        {
            CustomTypeName nameFields = null;
            if (_wallService.GetElementType(wall) == ElementType.Wall)
            {
                nameFields = _settingsService.GetWallNameFields();
            }
            else
            {
                nameFields = _settingsService.GetCeilingNameFields();
            }

            return nameFields;
        }



        public void SaveToArchicad_ToDelete()
        {
        }

        /// <summary>
        /// Reads the wizard answers, records them, and builds the recommended walls for each type
        /// and advantage into SolutionAnswersWalls and SolutionAnswersCeilings.
        /// </summary>
        public void GetSolutionAnswers()
        {
            var trackedAnswers = new Dictionary<string, string>();

            // BuildingClass must be set, since Split runs before the emptiness check below. The
            // text before the first comma is the class, e.g. "5,6" gives "5".
            var buildingClass = BuildingClass.Split(',')[0];
            trackedAnswers.Add("Building Class", buildingClass);

            var stories = Stories;
            // A null answer is stored as a null value, which Dictionary allows.
            trackedAnswers.Add("Stories", Stories);

            var framing = Framing;
            trackedAnswers.Add("Framing", Framing);

            // "4" stands for four or more stories (see the Stories setter).
            bool overFour = stories == "4";

            // Sent before validation, so incomplete answers are tracked too.
            _analyticsService.TrackEvent("Solutions Wizard", trackedAnswers);

            if (string.IsNullOrWhiteSpace(buildingClass) || string.IsNullOrWhiteSpace(stories) || string.IsNullOrWhiteSpace(framing))
            {
                return;
            }
            // By C# precedence, a row matches when its Stories equals the chosen value or is
            // "Any", whatever overFour is. Class and Framing must match exactly.
            var solutionAnswers = _solutionsParsedFromDb.Where(l => l.Class == buildingClass && ((!overFour && l.Stories == stories) || (overFour && l.Stories == stories || l.Stories == "Any")) && l.Framing == framing).ToList();

            
            // The first row's title is used. With no matching row there is no title, and the
            // answers below come out empty.
            SolutionResultsDescription = solutionAnswers.FirstOrDefault()?.ResultsTitle;

            // Merges all rows' recommendations; a key found in several rows gets the distinct
            // union of its model names.
            var recommendations = solutionAnswers
                           .Select(x => x.Recommendations) // Project the dictionaries into a set of pairs
                           .SelectMany(dict => dict) // Each pair represents a category and a string                          
                           .ToLookup(pair => pair.Key, pair => pair.Value) // Each key (category) might have multiple values (strings).
                           .ToDictionary(group => group.Key, group => group.Distinct().ToList());

            // Transform pairs into the appropriate format
            var uniqueWallTypes = recommendations.Values.Select(x => x).SelectMany(x => x).Distinct();


            // Maps each Model to its wall. A duplicate Model from GetWalls would make ToDictionary
            // throw.
            var wallsByModel = _wallService.GetWalls(uniqueWallTypes).ToDictionary(w => w.Model, w => w);

            // Keys have the form "type%advantage": "External Wall%Economical" splits into type
            // "External Wall" and advantage "Economical". A key without '%' throws. Model names
            // with no matching wall are dropped.
            var wallsByTypeAndAdvantage = recommendations.ToDictionary(x => new KeyValuePair<string, string>(x.Key.Split('%')[0],
                                                                       x.Key.Split('%')[1]),
                                                                    x => x.Value.Select(y =>
                                                                    {
                                                                        return wallsByModel.TryGetValue(y, out var w)
                                                                            ? w : null;
                                                                    })
                                                                    .Where(y => y != null)
                                                                    .ToList());



            // One empty list per distinct type, which all of that type's advantages share:
            // "External Wall%Economical" and "External Wall%Recommended" both fill the "External
            // Wall" list.
            var baseWalls = wallsByTypeAndAdvantage.Keys.Select(x => x.Key).Distinct().ToDictionary(x => x, y => new List<Wall>());

            foreach (var kv in wallsByTypeAndAdvantage)
            {
                var advantage = kv.Key.Value;
                var type = kv.Key.Key;
                foreach (var wall in kv.Value)
                {
                    // A copy is tagged so that a wall listed under several advantages keeps a
                    // separate Advantage per entry.
                    var mapped = wall.ShallowCopy();
                    mapped.Advantage = advantage;
                    baseWalls[type].Add(mapped);
                }
            }

            // Types whose name contains "ceiling" in any case go to the ceiling answers. Except
            // then removes those same entries (same key and list reference) to leave the walls.
            var ceilingAnswers = baseWalls.Where(x => x.Key.ToLower().Contains("ceiling")).ToDictionary(x => x.Key, x => x.Value);
            //used for template when creating the wall type answers
            SolutionAnswersWalls = baseWalls.Except(ceilingAnswers).ToDictionary(x => x.Key, x => x.Value);
            // Each is assigned through a raising setter, walls first.
            SolutionAnswersCeilings = ceilingAnswers;
        }

        private void SetTypeSelectedInGrid(object type)
        {
            // "Generic" leaves IsContextCeiling as it was; any other value changes nothing.
            switch (type?.ToString() ?? string.Empty)
            {
                case "Ceiling":
                    IsContextCeiling = true;
                    IsGeneric = false;
                    break;
                case "Wall":
                    IsContextCeiling = false;
                    IsGeneric = false;
                    break;
                case "Generic":
                    IsGeneric = true;
                    break;
            }
        }
        public bool ShowFolderPath { get; set; }
        public FolderSelection FolderSelectionWindow { get; set; }

        /// <summary>
        /// Records which grid the row came from, then opens the folder picker as a modal child of
        /// the main window.
        /// </summary>
        private void SaveToFolder(object type)
        {
            SetTypeSelectedInGrid(type);
            ShowFolderPath = true;
            FolderSelectionWindow = new FolderSelection();
            // Owned by the main window and kept out of the taskbar.
            FolderSelectionWindow.Owner = Application.Current.MainWindow;
            FolderSelectionWindow.ShowInTaskbar = false;

            // Modal: blocks until the folder window closes.
            FolderSelectionWindow.ShowDialog();


        }

        /// <summary>
        /// Saves the selected wall's Model into the folder given by SelectedFolderGuid, then
        /// records the event.
        /// </summary>
        private void SaveToFolderSelection()
        {
            if (SelectedWall != null)
            {
                // Generic rows take the ceiling flag from the main-tab type; other rows take it
                // from the grid they came from.
                var ceiling = IsGeneric ? IsCeilingType : IsContextCeiling;

                var trackedEvents = new Dictionary<string, string>();
                _folderService.AddWallToFolder(SelectedFolderGuid, SelectedWall.Model, ceiling);
                trackedEvents.Add("Save To Folder", SelectedWall.Model);
                _analyticsService.TrackEvent("Save To Folder", trackedEvents);
            }
        }

        /// <summary>
        /// Enabled by CanExport, which needs a selected wall.
        /// </summary>
        public ICommand ExportFileCommand
        {
            get
            {
                return _exportFileCommand ?? (_exportFileCommand = new RelayCommand(ExportFile, CanExport));
            }
        }

        /// <summary>
        /// Same shape as Draw, with action code 3, but nothing is added to the communication queue.
        /// </summary>
        private void ExportFile()
        {
            PerformingAction = -1;
            if (SelectedWall != null)
            {
                PerformingAction = 3;
                try
                {
                    _archicadService.TransformWallToArchicadJson(SelectedWall, IsCeilingType, PerformingAction, CustomIndexNumber);
                }
                catch (InvalidOperationException ex)
                {
                    // A wall whose layers can't be read is not saved.
                    MessageBox.Show(ex.Message);
                }
            }
        }

        #region Folders

        #region Methods

        /// <summary>
        /// Loads folders into Globals.Folders and then builds the tree from them, in that order.
        /// </summary>
        private void InitializeFolders()
        {
            _folderService.GetFoldersFromDbAndSetToGlobal();
            RefreshFolders();
        }

        /// <summary>
        /// Builds a new tree each time and assigns it, so bindings get a fresh list.
        /// </summary>
        public void RefreshFolders()
        {
            Folders = TransformToFolders(Globals.Folders);
        }

        public void CreateNewFolder(Guid? asChildOfFolderGuid = null)
        {
            _folderService.CreateNewFolder(asChildOfFolderGuid);
            RefreshFolders();
        }

        public void DeleteFolder(Guid folderGuid)
        {
            _folderService.DeleteFolder(folderGuid);
            RefreshFolders();
        }

        public void RenameFolder(Guid folderGuid, string renameTo)
        {
            _folderService.RenameFolder(folderGuid, renameTo);
            RefreshFolders();
        }

        /// <summary>
        /// Copying does not change the tree, so no refresh follows.
        /// </summary>
        public void CopyFolder(Guid folderGuid)
        {
            _folderService.CopyFolder(folderGuid);
        }

        public void PasteFolder(Guid? folderToPasteToGuid = null)
        {
            _folderService.PasteFolder(folderToPasteToGuid);
            RefreshFolders();
        }
        
        /// <summary>
        /// Builds the tree from the flat map of ids to folders, starting at the folders marked
        /// IsRootFolder.
        /// </summary>
        private IList<Folder> TransformToFolders(IDictionary<Guid, FolderForDb> foldersFromDb)
        {
            // Only root folders start the tree; children are attached recursively.
            return foldersFromDb.Values.Where(x => x.IsRootFolder).Select(x =>  new Folder(x.Id, x.Name, GetChildrenFolders(x.SubFolders, foldersFromDb), x.Walls, x.Ceilings)).ToList();
        }

        private IList<Folder> GetChildrenFolders(IList<Guid> subFolderGuids, IDictionary<Guid, FolderForDb> foldersFromDb)
        {
            // A folder with no subfolders gets null, not an empty list. Every listed subfolder id
            // must exist in foldersFromDb and the links must form a tree; otherwise the lookup
            // throws or the recursion does not end.
            if (subFolderGuids == null || !subFolderGuids.Any()) return null;

            var childrenFolders = new List<Folder>();
            foreach (var subFolderGuid in subFolderGuids)
            {
                // Indexer lookup, so each child id must be a key in the map.
                var currentFolder = foldersFromDb[subFolderGuid];
                var childFolder = new Folder(currentFolder.Id, currentFolder.Name, GetChildrenFolders(currentFolder.SubFolders, foldersFromDb), currentFolder.Walls, currentFolder.Ceilings);
                childrenFolders.Add(childFolder);
            }

            return childrenFolders;
        }

        #endregion

        #endregion

        private void SetFoldersDataGrid()
        {
            // Guid.Empty means no folder is chosen, and the grids keep their previous content.
            if (SelectedFolderGuid == Guid.Empty)
            {
                return;
            }
            // Walls and ceilings are read separately from the same folder.
            FoldersWallList = GetFolderWallsAndCeilingsFromDb(SelectedFolderGuid);
            var allCeilingsList = GetFolderWallsAndCeilingsFromDb(SelectedFolderGuid, true);
            // Ceilings with Mark "37" or "38" are listed as acoustic tiles and the rest as
            // ceilings. IsAcousticTiles tests the same numbers against the code of Mark's first
            // character.
            FoldersCeilingList = allCeilingsList.Where(x => x.Mark != "37" && x.Mark != "38").ToList();
            FoldersAcousticTilesList = allCeilingsList.Where(x => x.Mark == "37" || x.Mark == "38").ToList();

            // Assigned through raising properties so that the grids update.
            FoldersWallType = FoldersWallList;
            FoldersCeilingType = FoldersCeilingList;
            FoldersAcousticTilesType = FoldersAcousticTilesList;
        }
        
        public void DeleteSelectedWallFromFolder(bool isCeiling)
        {
            // SelectedWall must be set before this is called.
            _folderService.DeleteWallFromFolder(SelectedFolderGuid, SelectedWall.Model, isCeiling);
            RefreshFolders();
            // The selection is cleared after the tree refresh, which disables the commands that
            // need a wall.
            SelectedWall = null;
        }

        /// <summary>
        /// Removes every folder through the service, then rebuilds the now empty tree.
        /// </summary>
        public void DeleteAllFolders()
        {
            _folderService.DeleteAllFolders();
            RefreshFolders();
        }

        /// <summary>
        /// Returns the service's XML unchanged.
        /// </summary>
        public string GetFoldersXmlForExport()
        {
            return _folderService.GetFoldersXmlForExport();
        }

        /// <summary>
        /// Imports from XML and refreshes the tree.
        /// </summary>
        public void ImportFolders(string importXml)
        {
            _folderService.ImportFolders(importXml);
            RefreshFolders();
        }

        public bool ShowSubFolderProducts
        {
            get { return _showSubFolderProducts; }
            set
            {
                _showSubFolderProducts = value;
                // The grid is rebuilt before the change is raised, so bindings see the new lists.
                SetFoldersDataGrid();
                RaisePropertyChanged("ShowSubFolderProducts");
            }
        }

        private List<Wall> GetFolderWallsAndCeilingsFromDb(Guid forFolderGuid, bool getCeilings = false)
        {
            // The folder is looked up among the Descendants() of every root folder.
            var selectedFolder = Folders?.Select(x => x.Descendants()).SelectMany(x => x)?.Where(x => x.Id == forFolderGuid);
            
            if (selectedFolder == null || !selectedFolder.Any())
            {
                return new List<Wall>();
            }

            // If several folders match, the first is used.
            var folder = selectedFolder.First();
            if (folder == null)
            {
               return new List<Wall>();
            }

            if (!getCeilings)
            {
                var wallsInFolder = new List<string>();
                if (folder.Walls != null && folder.Walls.Any())
                {
                    wallsInFolder.AddRange(folder.Walls);
                }

                if (ShowSubFolderProducts)
                {
                    // Items from descendant folders are added only when ShowSubFolderProducts is
                    // on; Distinct below drops repeats.
                    var childWalls = folder.Descendants()?.Select(x => x.Walls)?.SelectMany(x => x);
                    if (childWalls != null && childWalls.Any()) wallsInFolder.AddRange(childWalls);
                }
                if (wallsInFolder != null && wallsInFolder.Any())
                {
                    // GetElementType keeps only walls here (only ceilings in the other branch), so
                    // an entry of the other kind does not show.
                    return _wallService.GetWalls(wallsInFolder.Distinct()).Where(x => _wallService.GetElementType(x) == ElementType.Wall).ToList();
                }
                return new List<Wall>();
            }
            else
            {
                var ceilingsInFolder = new List<string>();
                if (folder.Ceilings != null && folder.Ceilings.Any())
                {
                    ceilingsInFolder.AddRange(folder.Ceilings);
                }
                if (ShowSubFolderProducts)
                {
                    // Ceilings from descendant folders are added the same way as walls.
                    var childCeilings = folder.Descendants()?.Select(x => x.Ceilings)?.SelectMany(x => x);
                    if (childCeilings != null && childCeilings.Any()) ceilingsInFolder.AddRange(childCeilings);
                }

                if (ceilingsInFolder != null && ceilingsInFolder.Any())
                { 
                    // Duplicates are removed before the lookup.
                    return _wallService.GetWalls(ceilingsInFolder.Distinct()).Where(x => _wallService.GetElementType(x) == ElementType.Ceiling).ToList();
                }
                else
                {
                    return new List<Wall>();
                }
            }
            
        }

        #endregion

        #region Message token to handle ViewCollectionViewSource from View, needed for filtering

        private void Handle_ViewCollectionViewSourceMessageToken(ViewCollectionViewSourceMessageToken token)
        {
            // The view sends its CollectionViewSource through this message. Every Add/Remove
            // filter method dereferences DataSource, so the message must arrive before any filter
            // is applied.
            DataSource = token.DataSource;
        }

        #endregion

        #region PropertiesForUI

        /// <summary>
        /// -1 means no action. Draw sets 1 and ExportFile sets 3 while a wall is selected.
        /// </summary>
        private int _performingAction = -1;
        public int PerformingAction
        {
            get { return _performingAction; }
            set
            {
                _performingAction = value;
                RaisePropertyChanged("PerformingAction");
            }
        }



        /// <summary>
        /// Always false.
        /// </summary>
        public bool IsDebug
        {
            get
            {
                return false;
            }
        }
        #endregion
        #region Cleanup
        public override void Cleanup()
        {
            // The quit event is flushed at once, before the messenger registrations are dropped.
            _analyticsService.TrackEvent("Quit");
            _analyticsService.Flush();

           
            // These two registrations are dropped before the base cleanup runs.
            Messenger.Default.Unregister<IsBusyMessage>(this);

            Messenger.Default.Unregister<ViewCollectionViewSourceMessageToken>(this);
            base.Cleanup();
        }

        #endregion

    }
}
