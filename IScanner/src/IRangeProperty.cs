 
 /*
  * Integer property: settable Value plus read-only Minimum, Maximum and Default.
  */
 namespace IScanner
 {
     public interface IRangeProperty : IProperty
    {        
        int Value { get; set; }        
         int Minimum { get; }
         int Maximum { get; }
         int Default { get; }
     }
 }
