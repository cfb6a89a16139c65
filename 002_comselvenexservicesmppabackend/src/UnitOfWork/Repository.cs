/*
 * Wraps one Entity Framework DbSet per entity type for querying, lookup by key, adding and
 * removing; changes reach the database only when the shared context saves them.
 */
using System;
using System.Data.Entity;
using System.Linq;

namespace com.selvenex.services.mppa.datamodel.UnitOfWork
{
    public class Repository<T> where T : class
    {
        protected readonly DbSet<T> _dbSet;

        public Repository(MPPAEntities context)
        {
            _dbSet = context.Set<T>();
        }

        /// <summary>
        /// Returns the set itself as IQueryable, so filters added by callers run in the database
        /// when enumerated.
        /// </summary>
        public IQueryable<T> GetAll()
        {
            return _dbSet;
        }

        public virtual T Find(Guid guid)
        {
            return _dbSet.Find(guid);
        }

        public void Add(T entity)
        {
            _dbSet.Add(entity);
        }

        public void Delete(T entity)
        {
            _dbSet.Remove(entity);
        }
    }

    // AspNetUser.Id is the user's Guid kept as a string
    public class UserRepository : Repository<AspNetUser>
    {
        public UserRepository(MPPAEntities context) : base(context)
        {
        }

        /// <summary>
        /// Find matches the key's string form, which Guid.ToString gives as lowercase hyphenated
        /// text, so stored ids must use that format.
        /// </summary>
        public override AspNetUser Find(Guid guid)
        {
            return _dbSet.Find(guid.ToString());
        }
    }
}
