/* Stand-in for user32.dll's GetForegroundWindow, which Mono does not have: this desktop has no
   foreground window of the logon screen, so it answers 0 and the dialogs open without an owner. */
int GetForegroundWindow(void)
{
    return 0;
}
