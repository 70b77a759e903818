// Stands in for the Android billing plugin's hooks into the app's life (AndroidInAppPurchase): with no billing
// service there are no purchases to look up on resuming and no connection to close on quitting.
public static class AndroidInAppPurchase
{
	public static void OnApplicationResumed ()
	{
	}

	public static void OnApplicationQuit ()
	{
	}
}
