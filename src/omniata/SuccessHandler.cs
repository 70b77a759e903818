 
/*
 * Delegate that receives a text and an integer ms, the same shape as ErrorHandler.
 */
namespace omniata {
  public delegate void SuccessHandler(string text, int ms);

}
