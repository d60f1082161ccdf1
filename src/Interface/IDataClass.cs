using System;
using System.Collections.Concurrent;

namespace DalleNor.Interface
{
    /// <summary>
    /// Ensures we have a value for ID in our classes.
    /// We can then be sure we have it in our generic functions.
    /// </summary>
    public interface IDataClass
    {
        string ID { get; set; }
        /// <summary>
        /// Last write time in UTC; cache sync compares this against client copies.
        /// </summary>
        DateTime Vts { get; set; }
    }
}
