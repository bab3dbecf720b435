 
 /*
  * Property adding a settable Enabled flag and a ShowDialog method.
  */
 namespace IScanner
 {
     public interface IFilterProperty : IProperty
     {         
         bool Enabled { get; set; }
         void ShowDialog();
     }
 }
