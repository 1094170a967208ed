using System;
using Autodesk.Revit.DB;
using System.Linq;

namespace Obvivel.Revit2022.Updaters
{
    /// <summary>
    ///     Watches for material changes
    /// </summary>
    public class MaterialWatcherUpdater : IUpdater
    {
        private static AddInId _appId;
        private static UpdaterId _updaterId;
        public Action _action;

        public MaterialWatcherUpdater(AddInId id, Action action)
        {
            _appId = id;
            // The updater id has to stay the same across sessions, so the GUID is fixed. Both
            // fields are static, so constructing another instance replaces them for every
            // instance.
            _updaterId = new UpdaterId(_appId, new Guid("5E26B8FF-B74F-455A-9675-1C1184576E9B"));
            _action = action;
        }

        public void Execute(UpdaterData data)
        {
            Document doc = data.GetDocument();

            // Union drops ids that appear in more than one list, so each element is checked once.
            foreach (ElementId changedElementId in data.GetAddedElementIds().Union(data.GetDeletedElementIds()).Union(data.GetModifiedElementIds()))
            {
                // A deleted element no longer resolves and comes back null, so a deleted id counts
                // as a material change.
                Element elem = doc.GetElement(changedElementId);

                Material mat = elem as Material;
                if (mat != null || data.GetDeletedElementIds().Contains(changedElementId))
                {
                    // Runs once per changed material or deleted id, so a change touching three
                    // materials calls the action three times.
                    _action.Invoke();
                }
            }
        }

        public string GetAdditionalInformation()
        {
            return "This updater watches for changes to materials";
        }

        public ChangePriority GetChangePriority()
        {
            return ChangePriority.GraphicsElements;
        }

        public UpdaterId GetUpdaterId()
        {
            return _updaterId;
        }

        public string GetUpdaterName()
        {
            return "ElevationWatcherUpdater";
        }
    }
}
