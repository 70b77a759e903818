 
/*
 * Delegate that receives an error message and an integer named ms.
 */
namespace omniata {
  public delegate void ErrorHandler(string message, int ms);

}
