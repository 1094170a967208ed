/*
 * Declares the data operations callers use. These insert LiteDB documents into named collections,
 * ensure field indexes, and read wall and ceiling records back as Document dictionaries that no
 * longer hold LiteDB types.
 */
using Obvivel.DataAccessLayer.DataTypes;
using LiteDB;

namespace Obvivel.DataAccessLayer
{
    
    public interface IRepository
    {
        void AddDocument(BsonDocument doc, string collectionName);

        void AddDocuments(System.Collections.Generic.IEnumerable<BsonDocument> docs, string collectionName);

        void SetIndexes(string collectionName, System.Collections.Generic.IEnumerable<string> indexNames);

        DocumentCollection GetWallTypes();

        DocumentCollection GetCeilingTypes();

        DocumentCollection GetWallsByMarks(System.Collections.Generic.IEnumerable<int> marks);

        DocumentCollection GetWallsByModels(System.Collections.Generic.IEnumerable<string> models);

        /// <summary>
        /// In Repository this returns the first matching wall, or an empty Document when none
        /// match.
        /// </summary>
        Document GetSampleWallByMark(System.Collections.Generic.IEnumerable<int> marks);
    }
}
