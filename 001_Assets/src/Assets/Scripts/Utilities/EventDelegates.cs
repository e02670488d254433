/// <summary>
/// Delegate signatures for joystick state events and for events carrying a writable abort flag.
/// </summary>
public delegate void JoystickStateEventHandler(object sender, JoystickStateEventArgs e);
public delegate void AbortEventHandler(object sender, AbortEventHandlerArgs e);
