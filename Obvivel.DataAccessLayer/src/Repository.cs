/*
 * Stores and reads records in one password-protected LiteDB file whose path the constructor builds
 * from the 64-bit Program Files folder and the DatabaseFile app setting. Every method opens its
 * own LiteDatabase from that connection string and disposes it before returning, so calls share no
 * open connection. Write methods pass BsonDocuments straight to LiteDB. Read methods copy each
 * result into a Document of raw values, so callers hold no LiteDB objects once the database
 * closes.
 */
using LiteDB;
using System;
using System.Collections.Generic;
using System.Linq;
using Obvivel.DataAccessLayer.DataTypes;
using System.IO;
using System.Configuration;
using System.Globalization;

namespace Obvivel.DataAccessLayer
{
    public class Repository : IRepository
    {
        /// <summary>
        /// Only the constructor sets this, and every method opens a new database with it, so
        /// changing it later redirects all later calls.
        /// </summary>
        public string _connectionString;
        public Repository()
        {
            // ProgramW6432 is the Windows variable for the 64-bit Program Files folder. The
            // combined path ends in a backslash, so the configured file name is appended directly
            // to it.
            string databaseFile = Path.Combine(Environment.GetEnvironmentVariable("ProgramW6432"), @"BELRITRO\BIMWizard\") + ConfigurationManager.AppSettings["DatabaseFile"];
            string databasePassword = @"<database-password>";
            _connectionString = "Filename=" + databaseFile + "; Password=" + databasePassword + ";";
        }

        /// <summary>
        /// Deletes the whole named collection, including its documents and indexes, and discards
        /// the flag that says whether it existed.
        /// </summary>
        public void DropCollection(string collectionName)
        {
            using (var db = new LiteDatabase(_connectionString))
            {
                db.DropCollection(collectionName);
            }
        }

        public void AddDocument(BsonDocument doc, string collectionName)
        {
            using (var db = new LiteDatabase(_connectionString))
            {
                var collection = db.GetCollection(collectionName);
                // LiteDB assigns an _id when the document has none.
                collection.Insert(doc);
            }
        }


        public void AddDocuments(IEnumerable<BsonDocument> docs, string collectionName)
        {
            using (var db = new LiteDatabase(_connectionString))
            {
                var collection = db.GetCollection(collectionName);
                collection.Insert(docs);
            }
        }

        public void SetIndexes(string collectionName, IEnumerable<string> indexNames)
        {
            using (var db = new LiteDatabase(_connectionString))
            {
                var collection = db.GetCollection(collectionName);
                foreach (var indexName in indexNames)
                {
                    // EnsureIndex creates an index only when it is missing, so repeating a name,
                    // or calling this again, leaves existing indexes unchanged.
                    collection.EnsureIndex(indexName);
                }

            }
        }

        public void SetIndex(string collectionName, string indexName)
        {
            using (var db = new LiteDatabase(_connectionString))
            {
                var collection = db.GetCollection(collectionName);
                collection.EnsureIndex(indexName);
            }
        }

        public DocumentCollection GetWallTypes()
        {
            return GetAll("WallFilters");
        }
        
        public DocumentCollection GetCeilingTypes()
        {
            return GetAll("CeilingFilters");
        }

        public DocumentCollection GetWallsByMarks(IEnumerable<int> marks)
        {
            DocumentCollection results = new DocumentCollection();
            BsonArray marksArray = new BsonArray();
            // Each mark becomes an invariant-culture string, for example 42 becomes "42". The
            // query therefore matches only Mark fields stored as strings, not as numbers.
            marks.ToList().ForEach(m => marksArray.Add(new BsonValue(m.ToString(CultureInfo.InvariantCulture))));

            using (var db = new LiteDatabase(_connectionString))
            {
                
                // ToList reads all matches before the using block disposes the database.
                db.GetCollection("Walls").Find(Query.In("Mark", marksArray)).ToList().ForEach(f =>
                {
                    Document d = new Document();
                    foreach (var key in f.Keys)
                    {
                        // RawValue unwraps each BsonValue so the Document carries plain .NET
                        // objects.
                        d.Add(key, f[key].RawValue);
                    }
                    results.Add(d);
                });
            }
            return results;
        }

        public DocumentCollection GetWallsByModels(IEnumerable<string> models)
        {
            DocumentCollection results = new DocumentCollection();
            BsonArray modelsArray = new BsonArray();
            // Null and empty models are dropped first. ToString on a string returns it unchanged,
            // so the culture argument has no effect here.
            models.Where(d => !string.IsNullOrEmpty(d) ).ToList().ForEach(m => modelsArray.Add(new BsonValue(m.ToString(CultureInfo.InvariantCulture))));

            using (var db = new LiteDatabase(_connectionString))
            {

                db.GetCollection("Walls").Find(Query.In("Model", modelsArray)).ToList().ForEach(f =>
                {
                    Document d = new Document();
                    foreach (var key in f.Keys)
                    {
                        d.Add(key, f[key].RawValue);
                    }
                    results.Add(d);
                });
            }
            return results;
        }

        public Document GetSampleWallByMark(IEnumerable<int> marks)
        {
            
            BsonArray marksArray = new BsonArray();
            marks.ToList().ForEach(m => marksArray.Add(new BsonValue(m.ToString(CultureInfo.InvariantCulture))));

            using (var db = new LiteDatabase(_connectionString))
            {
                // Only the first match is taken, and FirstOrDefault yields null when no wall has
                // any of the given marks.
                BsonDocument wall = db.GetCollection("Walls").Find(Query.In("Mark", marksArray)).FirstOrDefault();
                
                Document d = new Document();
                if(wall!=null)
                 foreach (var key in wall.Keys)
                    {
                        d.Add(key, wall[key].RawValue);
                    }
                // When nothing matched, this is an empty Document, never null.
                return d;
            }
        }

        public Document GetSampleWallByName(IEnumerable<string> names)
        {
            BsonArray namesArray = new BsonArray();
            // Names are used as given, without dropping null or empty entries, and are matched
            // against FileName.
            names.ToList().ForEach(m => namesArray.Add(new BsonValue(m)));

            using (var db = new LiteDatabase(_connectionString))
            {
                BsonDocument wall = db.GetCollection("Walls").Find(Query.In("FileName", namesArray)).FirstOrDefault();

                Document d = new Document();
                if (wall != null)
                    foreach (var key in wall.Keys)
                    {
                        d.Add(key, wall[key].RawValue);
                    }
                return d;
            }
        }

        /// <summary>
        /// Reads every document in the named collection. GetWallTypes and GetCeilingTypes are thin
        /// wrappers over this method.
        /// </summary>
        public DocumentCollection GetAll(string collectionName)
        {
            DocumentCollection results = new DocumentCollection();
            using (var db = new LiteDatabase(_connectionString))
            {
                db.GetCollection(collectionName).FindAll().ToList().ForEach(f =>
                {
                    Document d = new Document();
                    foreach (var key in f.Keys)
                    {
                        d.Add(key, f[key].RawValue);
                    }
                    results.Add(d);
                });
            }
            return results;
        }
    }
}
