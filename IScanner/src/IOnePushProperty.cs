 
 /*
  * Property that adds one member: Push, taking and returning nothing.
  */
 namespace IScanner
 {
     public interface IOnePushProperty : IProperty
    {
        void Push();
    }
 }
