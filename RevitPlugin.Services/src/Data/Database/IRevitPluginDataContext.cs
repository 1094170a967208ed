/*
 * Asks a data context whether an entity has pending changes.
 */
using System.Data.Entity;

namespace RevitPlugin.Services.Data.Database
{
	public interface IRevitPluginDataContext
	{
		bool IsModified<TEntity>(TEntity entity) where TEntity : class;
	}
}
