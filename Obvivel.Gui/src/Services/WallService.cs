using Obvivel.DataAccessLayer;
using Obvivel.DataAccessLayer.DataTypes;
using Obvivel.Gui.Models;
using System.Collections.Generic;
using System.Linq;

namespace Obvivel.Gui.Services
{
    public class WallService : IWallService
    {
        private IRepository _repository;

        /// <summary>
        /// This is a hashset that keeps the list of all the wall marks
        /// It is used to decide whether an input mark belongs to a wall or a ceiling
        /// It is built using the wall types loaded from the database
        /// </summary>
        private readonly HashSet<int> _wallMarks;

        public WallService(IRepository repository)
        {
            _repository = repository;

            // Built once from the database when the service is created, so wall types added later
            // are not seen and GetElementType treats their marks as ceilings. A stored Mark of
            // "12&15" adds both 12 and 15.
            _wallMarks = new HashSet<int>(
                GetWallTypes().SelectMany(t => t.Mark));
        }

        public IEnumerable<WallCeilingType> GetWallTypes()
        {
            var documentCollection = _repository.GetWallTypes();
            return TranslateDocumentsToWallCeilingTypes(documentCollection);
        }

        public IEnumerable<WallCeilingType> GetCeilingTypes()
        {
            var documentCollection = _repository.GetCeilingTypes();
            return TranslateDocumentsToWallCeilingTypes(documentCollection);
        }

        public ElementType GetElementType(Wall wall)
        {
            // A missing or non-numeric Mark is classed as a wall, never as a ceiling.
            if (!int.TryParse(wall.TryGetValue("Mark"), out int mark))
            {
                return ElementType.Wall;
            }

            // Any numeric mark that no wall type holds counts as a ceiling, even if no ceiling
            // type holds it either.
            return _wallMarks.Contains(mark)
                ? ElementType.Wall
                : ElementType.Ceiling;
        }

        public Wall GetSampleWall(IEnumerable<int> marks)
        {
            var document = _repository.GetSampleWallByMark(marks);

            // Wraps the single document so it goes through the same conversion and priority sort
            // as a full result set.
            var docCollection = new DocumentCollection
            {
                document
            };

            return PrepareWallList(docCollection).FirstOrDefault();
        }

        public IEnumerable<Wall> GetWalls(int mark)
        {
            return GetWalls(new List<int> { mark });
        }

        /// <summary>
        /// Gets walls from a collection of marks
        /// </summary>
        /// <param name="marks">The marks of the exact wall or ceiling type</param>
        public IEnumerable<Wall> GetWalls(IEnumerable<int> marks)
        {
            return PrepareWallList(_repository.GetWallsByMarks(marks));
        }

        /// <summary>
        /// Gets walls from a list of models
        /// </summary>
        /// <param name="models">The models of the exact walls</param>
        public IEnumerable<Wall> GetWalls(IEnumerable<string> models)
        {
            return PrepareWallList(_repository.GetWallsByModels(models));
        }

        private static IEnumerable<Wall> PrepareWallList(DocumentCollection results)
        {
            List<Wall> wallList = new List<Wall>();
            foreach (Document document in results)
            {
                var wall = new Wall();
                foreach (var keyValue in document)
                {
                    // Only the "Boundaries" entry goes into both Properties and Boundaries; every
                    // other entry goes only into Properties.
                    if (keyValue.Key != "Boundaries")
                    {
                        wall.Properties.Add(keyValue.Key, keyValue.Value.ToString());
                        continue;
                    }

                    wall.Properties.Add(keyValue.Key, keyValue.Value.ToString());
                    wall.Boundaries.Add(keyValue.Key, keyValue.Value.ToString());
                }
                wallList.Add(wall);
            }
            // OrderBy is stable, so walls with equal Priority keep the order the database returned
            // them in.
            return wallList.OrderBy(w => w.Priority).ToList();
        }

        private IEnumerable<WallCeilingType> TranslateDocumentsToWallCeilingTypes(DocumentCollection results)
        {
            // Select is lazy, so each enumeration translates the documents again, and a parse
            // error surfaces when the result is enumerated rather than when this method returns.
            return results.Select(TranslateDocumentToWallCeilingType);
        }

        /// <summary>
        /// Factory method
        /// </summary>
        private WallCeilingType TranslateDocumentToWallCeilingType(Document doc)
        {
            // ListPos must hold an integer string, or int.Parse throws.
            var wt = new WallCeilingType
            {
                Name = doc["Walldropdownmenuname"].ToString(),
                ListPosition = int.Parse(doc["ListPos"].ToString()),
                Mark = GetMarks(doc)
            };

            SetActiveFilters(wt, doc);
            return wt;
        }

        private void SetActiveFilters(WallCeilingType wallType, Document doc)
        {
            // Every name in PropertyNames must be a key of the document, or ApplicationException
            // is thrown. A filter is active only when its value is exactly "A".
            foreach (var propName in wallType.PropertyNames)
            {
                if (!doc.ContainsKey(propName))
                {
                    throw new System.ApplicationException("Document Does not contain key");
                }

                wallType.ActiveFilters.Add(propName, doc[propName].ToString() == "A");
            }
        }

        private List<int> GetMarks(Document doc)
        {
            List<int> result = new List<int>();
            // Mark holds one or more integers joined by '&', so "101&102" gives [101, 102]. An
            // empty or non-numeric piece, such as one left by a trailing '&', makes int.Parse
            // throw.
            doc["Mark"]
                .ToString()
                .Split('&')
                .ToList()
                .ForEach(m => result.Add(int.Parse(m)));

            return result;
        }
    }
}
