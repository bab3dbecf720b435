 
 /*
  * Boolean property: a settable Switch state and a read-only Default.
  */
 namespace IScanner
 {
     public interface ISwitchProperty : IProperty 
    {        
        bool Switch { get; set; }        
         bool Default { get; }
    }
 }
