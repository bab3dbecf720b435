 
 /*
  * Double-valued property with read-only minimum, maximum and default bounds.
  */
 namespace IScanner
 {
     public interface IAbsoluteValuesProperty : IProperty
    {        
        double Value { get; set; }        
        double Minimum { get; }
        double Maximum { get; }
        double Default { get; }
    }
 }
