/*
 * Stand-in for uxtheme.dll's SetWindowTheme (Windows visual styles), which does not exist on
 * this host. Mono draws its own controls, so there is no theme to switch: the call succeeds.
 */
int SetWindowTheme(void *hwnd, const void *appName, const void *partList)
{
    return 0;
}
