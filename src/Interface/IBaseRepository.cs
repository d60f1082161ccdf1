using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Concurrent;

namespace DalleNor.Interface
{
	/// <summary>
	/// Generic repository interface
	/// </summary>
	/// <typeparam name="T">The entity type this repository is for.</typeparam>
    public interface IBaseRepository<T> where T : IDataClass, new()
	{
        IQueryable<T> GetAll();
        /// <summary>
        /// Returns the single match, or null when nothing matches.
        /// </summary>
        T GetBy(Expression<Func<T, bool>> filter);
        T AddNew(T entity);
        IEnumerable<T> AddRangeNew(IEnumerable<T> entityList);
        T Update(T entity);
        bool Delete(T entity);
        /// <summary>
        /// Runs a query expression given as text over this entity's collection.
        /// </summary>
        object DynamicLinq(string linq);
        Int64 Count();
	}
}
