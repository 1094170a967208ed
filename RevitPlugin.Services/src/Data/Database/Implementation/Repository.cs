/*
 * Generic Entity Framework repository over one entity set of a RevitPluginDataContext. Queries
 * come back as IQueryable and run only when enumerated. The constructor sets ShareContext to true,
 * so Create, Delete, Clear and Update only change the context's tracked state and return 0. Their
 * changes reach the database only when Save is called. The paged Filter counts the matches, orders
 * them by entity key, then skips to and takes one page.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Linq.Expressions;

namespace RevitPlugin.Services.Data.Database.Implementation
{
	public class Repository<TObject, TContext> : IRepository<TObject>
		where TObject : class 
		where TContext : RevitPluginDataContext
	{
		/// <summary>The application context</summary>
		protected TContext Context;

		/// <summary>Determines if the context is shared</summary>
		protected readonly bool ShareContext;

		/// <summary>
		/// Constructor for the Repository class
		/// </summary>
		/// <param name="context">The application context</param>
		public Repository(TContext context)
		{
			Context = context;
			ShareContext = true;
		}

		/// <summary>
		/// An instance of a DbSet with the proper type
		/// </summary>
		protected DbSet<TObject> DbSet
		{
			get
			{
				return Context.Set<TObject>();
			}
		}

		/// <summary>
		/// Disposes the context
		/// </summary>
		public void Dispose()
		{
			// Because ShareContext is true, disposing the repository also disposes the context
			// passed to the constructor.
			if (ShareContext && (Context != null))
				Context.Dispose();
		}

		public virtual IQueryable<TObject> All()
		{
			return DbSet.AsQueryable<TObject>();
		}

		public virtual IQueryable<TObject> Filter(Expression<Func<TObject, bool>> predicate)
		{
			return DbSet.Where(predicate).AsQueryable<TObject>();
		}

		public IQueryable<TObject> Filter<TKey>(Expression<Func<TObject, bool>> filter, out int total, int index = 0, int size = 50)
		{
			// The TKey type argument is not used; the call goes to the non-generic overload.
			return Filter(filter, out total, index, size);
		}

		public virtual IQueryable<TObject> Filter(Expression<Func<TObject, bool>> filter, out int total, int index = 0, int size = 50)
		{
			// For example, index 2 and size 50 skip 100 rows and return at most the next 50.
			int skipCount = index * size;
			var resultSet = filter != null ? DbSet.Where(filter).AsQueryable() : DbSet.AsQueryable();
			// The total counts all matching rows before paging.
			total = resultSet.Count();
			// LINQ to Entities skips only over a sorted query, so the rows are ordered by the entity key.
			var keys = ((IObjectContextAdapter)Context).ObjectContext.CreateObjectSet<TObject>().EntitySet.ElementType.KeyMembers;
			var row = Expression.Parameter(typeof(TObject), "row");
			for (var i = 0; i < keys.Count; i++)
			{
				var key = Expression.Property(row, keys[i].Name);
				// Builds Queryable.OrderBy for the first key and ThenBy for each further key, each
				// with a lambda of the form row => row.Key.
				resultSet = resultSet.Provider.CreateQuery<TObject>(Expression.Call(typeof(Queryable), i == 0 ? "OrderBy" : "ThenBy", new[] { typeof(TObject), key.Type }, resultSet.Expression, Expression.Lambda(key, row)));
			}
			resultSet = skipCount == 0 ? resultSet.Take(size) : resultSet.Skip(skipCount).Take(size);
			return resultSet.AsQueryable();
		}

		public bool Contains(Expression<Func<TObject, bool>> predicate)
		{
			return DbSet.Count(predicate) > 0;
		}

		public virtual TObject Find(params object[] keys)
		{
			return DbSet.Find(keys);
		}

		public virtual TObject Find(Expression<Func<TObject, bool>> predicate)
		{
			// Returns null when nothing matches.
			return DbSet.FirstOrDefault(predicate);
		}

		public virtual TObject Create(TObject e)
		{
			var newEntry = DbSet.Add(e);
			if (!ShareContext)
				Context.SaveChanges();
			return newEntry;
		}

		/// <summary>
		/// "Creates" a list of the specified objects
		/// </summary>
		/// <param name="list">List of objects</param>
		public virtual void Create(IEnumerable<TObject> list)
		{
			foreach (TObject t in list)
			{
				Create(t);
			}
		}

		public virtual int Count
		{
			get
			{
				return DbSet.Count();
			}
		}

		public TObject Refresh(TObject original)
		{
			// Attach starts tracking the given instance as unchanged; it does not reload its
			// values from the database.
			return DbSet.Attach(original);
		}

		public int Save()
		{
			return Context.SaveChanges();
		}

		public bool IsModified(TObject t)
		{
			return Context.IsModified(t);
		}

		public virtual int Delete(TObject e)
		{
			DbSet.Remove(e);
			if (!ShareContext)
				return Context.SaveChanges();
			return 0;
		}

		public virtual int DeleteAll()
		{
			foreach (var e in DbSet)
			{
				DbSet.Remove(e);
			}
			return 0;
		}

		public virtual int Clear()
		{
			foreach (var e in DbSet)
			{
				DbSet.Remove(e);
			}
			if (!ShareContext)
				return Context.SaveChanges();
			return 0;
		}

		public virtual int Update(TObject e)
		{
			// Attaching the entity and then marking its entry Modified makes SaveChanges write
			// every property of the entity.
			var entry = Context.Entry<TObject>(e);
			DbSet.Attach(e);
			entry.State = EntityState.Modified;
			
			if (!ShareContext)
				return Context.SaveChanges();
			
			return 0;
		}


		public virtual int Delete(Expression<Func<TObject, bool>> predicate)
		{
			// Matching entities are loaded by enumerating the filter query, and each one is then
			// removed.
			var objects = Filter(predicate);
			foreach (var obj in objects)
				DbSet.Remove(obj);
			if (!ShareContext)
				return Context.SaveChanges();
			return 0;
		}
	}
}
