/*
 * Drives the options view models the way the options window does: edits go through their commands,
 * and the options view model's save and cancel commands reach every listening view model through
 * the messenger. The wall name setting is reset to the default parts before each test, and every
 * created view model is cleaned up afterwards so no instance reacts to a later test's messages.
 * Results are checked in the stored settings and in names generated for exported walls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using Obvivel.DataAccessLayer;
using Obvivel.Gui.Models;
using Obvivel.Gui.Services;
using Obvivel.Gui.Utilities.Messages;
using Obvivel.Gui.Utilities.RevitExporter;
using Obvivel.Gui.ViewModel;
using Xunit;

namespace Obvivel.Tests.Gui
{
	public class OptionsTests : IDisposable
	{
		private readonly SettingsService _settings = new SettingsService();
		/// <summary>
		/// Its save and cancel commands send the messages the other view models listen for.
		/// </summary>
		private readonly OptionsViewModel _options = new OptionsViewModel();
		private readonly List<ViewModelBase> _listening = new List<ViewModelBase>();

		public OptionsTests()
		{
			GuiData.Init();
			// Starts each test from the default wall name parts.
			_settings.UpdateWallNameFields(GuiData.Name(CustomTypeNamePart.DefaultFields));
		}

		public void Dispose()
		{
			// Cleanup unregisters each view model from the messenger.
			_listening.ForEach(viewModel => viewModel.Cleanup());
		}

		private T Listening<T>(T viewModel) where T : ViewModelBase
		{
			_listening.Add(viewModel);
			return viewModel;
		}

		/// <summary>
		/// Every type-name view model made here is tracked for cleanup.
		/// </summary>
		private OptionTypeNameViewModel TypeName(ElementType type) => Listening(new OptionTypeNameViewModel(type, _settings, new FieldService(), new FileService()));

		[Fact]
		public void SavedTypeNamePartsNameTheWallsSentToRevit()
		{
			var typeName = TypeName(ElementType.Wall);
			Assert.Equal(new[] { "Default Name", "Model Number" }, typeName.Parts.Select(p => p.Title));
			Assert.Contains(typeName.AvailableFields, f => f.Key == "width");
			Assert.DoesNotContain(typeName.AvailableFields, f => f.Key == "TrueW");
			// Removes "Default Name", then appends " W" and the width field, leaving model, " W",
			// width.
			typeName.SelectedPart = typeName.Parts[0];
			typeName.RemovePartCommand.Execute(null);
			typeName.CustomText = " W";
			typeName.AddCustomTextCommand.Execute(null);
			typeName.SelectedField = typeName.AvailableFields.Single(f => f.Key == "width");
			typeName.AddFieldCommand.Execute(null);

			_options.SaveCommand.Execute(null);

			var wallService = new WallService(new Repository());
			var wall = wallService.GetWalls(new[] { "OBV-IW-01" }).Single();
			// Model OBV-IW-01, then " W", then width 90, gives "OBV-IW-01 W90".
			Assert.Equal("OBV-IW-01 W90", wall.GenerateName(_settings.GetWallNameFields()));
			Assert.Equal("OBV-IW-01 W90", new WallExporter(_settings, wallService).ExportData(wall)["RevitFamilyTypeName"]);
			// The family type name itself is left unchanged by the name setting.
			Assert.Equal("Obvivel Internal Wall 90", wall.RevitFamilyTypeName);
		}

		[Fact]
		public void TheModelPartCannotBeRemovedAndCancelDropsTheEdits()
		{
			var typeName = TypeName(ElementType.Wall);
			typeName.SelectedPart = typeName.Parts.Single(p => p.IsModelField);
			Assert.False(typeName.RemovePartCommand.CanExecute(null));
			typeName.SelectedPart = typeName.Parts[0];
			// With two parts, moving the first down swaps them.
			typeName.MoveDownCommand.Execute(null);
			Assert.Equal("Model Number", typeName.Parts[0].Title);

			// Cancel sends the reset message, so the edited list is reloaded from settings.
			_options.CancelCommand.Execute(null);

			Assert.Equal(new[] { "Default Name", "Model Number" }, typeName.Parts.Select(p => p.Title));
			Assert.Equal(new[] { "RevitFamilyTypeName", "Model" }, _settings.GetWallNameFields().Parts.Select(p => p.PredefinedField.Key));
		}

		[Fact]
		public void SaveWritesTheGeneralSettingsAndClosesTheWindow()
		{
			var general = Listening(new GeneralViewModel(_settings));
			var closed = false;
			Messenger.Default.Register<CloseOptionsWindowMessage>(this, m => closed = true);
			general.IsAutoMinimized = !_settings.GetGeneralSettings().IsAutoMinimized;
			general.ShowExportButton = !_settings.GetGeneralSettings().ShowExportButton;
			var expected = (general.IsAutoMinimized, general.ShowExportButton);

			_options.SaveCommand.Execute(null);
			// Unregistered right after saving so the handler does not outlive this test.
			Messenger.Default.Unregister<CloseOptionsWindowMessage>(this);

			Assert.True(closed);
			Assert.Equal(expected, (_settings.GetGeneralSettings().IsAutoMinimized, _settings.GetGeneralSettings().ShowExportButton));
		}

		[Fact]
		public void ShowHelpOnStartupIsSavedByItsCommand()
		{
			var help = new HelpViewModel(_settings);
			// Flips the stored value, so the assert fails if the command saves nothing.
			var wanted = !help.ShowHelpOnStartup;
			help.ShowHelpOnStartup = wanted;

			help.UpdateShowHelpOnStartupCommand.Execute(null);

			Assert.Equal(wanted, _settings.GetGeneralSettings().ShowHelpOnStartup);
		}
	}
}
