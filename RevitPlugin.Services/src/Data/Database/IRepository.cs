using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace RevitPlugin.Services.Data.Database
{
	/// <summary>
	/// Storage contract for one entity type. It is disposable because implementations own the data
	/// context.
	/// </summary>
	public interface IRepository<T> : IDisposable where T : class
	{
        /// <summary>
        /// Gets all objects from database
        /// </summary>
        IQueryable<T> All();

        /// <summary>
        /// Gets objects via a filter
        /// </summary>
        /// <param name="predicate">Specifies the filter</param>
        IQueryable<T> Filter(Expression<Func<T, bool>> predicate);

        /// <summary>
        /// Gets objects from database by filter.
        /// </summary>
        /// <param name="filter">Specified a filter</param>
        /// <param name="total">Returns the total records count of the filter.</param>
        /// <param name="index">Specifies the page index.</param>
        /// <param name="size">Specifies the page size</param>
        IQueryable<T> Filter<TKey>(Expression<Func<T, bool>> filter, out int total, int index = 0, int size = 50);

        /// <summary>
        /// Determines whether or not database contains object
        /// </summary>
        /// <param name="predicate">Expression</param>
        bool Contains(Expression<Func<T, bool>> predicate);

        /// <summary>
        /// Find objects via a key
        /// </summary>
        T Find(params object[] keys);

        /// <summary>
        /// Find object via a predicate
        /// </summary>
        /// <param name="predicate">Expression to find an object</param>
        T Find(Expression<Func<T, bool>> predicate);

        /// <summary>
        /// Create an object with a generic type
        /// </summary>
        /// <param name="t">The object</param>
        T Create(T t);

		/// <summary>
		/// Create from list
		/// </summary>
		void Create(IEnumerable<T> list);

		/// <summary>
        /// Delete an object with a generic type
        /// </summary>
        /// <param name="t">The object</param>
        int Delete(T t);

        /// <summary>
        /// Delete the objects matching a predicate
        /// </summary>
        /// <param name="predicate">Expression to find the objects</param>
        int Delete(Expression<Func<T, bool>> predicate);

        /// <summary>
        /// Clears all objects
        /// </summary>
        int Clear();

        /// <summary>
        /// Updates an object with a generic type
        /// </summary>
        /// <param name="t">The object</param>
        int Update(T t);

        /// <summary>
        /// The count of how many items there are.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Attaches the object to the context as unchanged and returns it.
        /// </summary>
        T Refresh(T original);

        /// <summary>
        /// Writes all staged changes and returns the number of affected rows.
        /// </summary>
        int Save();

		/// <summary>
		/// Reports whether the context tracks the entity as modified.
		/// </summary>
		bool IsModified(T t);
	}
}
