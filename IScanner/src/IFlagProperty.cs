/*
 * Integer property with a settable Value, a read-only Values list and Default.
 */
using System.Collections.Generic;
 
 namespace IScanner
 {
     public interface IFlagProperty : IProperty
     {        
         int Value { get; set; }        
         List<int> Values { get; }              
         int Default { get; }                 
     }
 }
