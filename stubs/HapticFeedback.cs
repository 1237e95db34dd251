// Stands in for the device haptics plugin that the game calls as HapticFeedback.LightFeedback()
// (a short vibration on button press and card pick-up); there is no device here, so it does nothing.
public static class HapticFeedback
{
    public static void LightFeedback() { }
}
