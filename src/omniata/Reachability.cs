 
/*
 * Contract with a single method that returns a bool named Reachable.
 */
namespace omniata {
  public interface Reachability {
    bool Reachable();
  }
  
}
