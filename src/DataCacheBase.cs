/*
 * Holds a string-keyed dictionary of ISignalREventCommand instances that starts empty and can be
 * replaced through its public setter.
 */
using System.Collections.Generic;
using DalleNor.Interface;


namespace DalleNor
{
   public class DataCacheBase
   {
      public Dictionary<string, ISignalREventCommand> CacheDictionary { get; set; }
      public DataCacheBase()
      {
         CacheDictionary = new Dictionary<string, ISignalREventCommand>();
      }
   }
}
