/*
 * Stand-in for the joystick functions of Windows' winmm.dll (a device), which Mono lacks.
 * No foot pedal or other joystick is attached on this host: there are no joystick slots,
 * and every call on a joystick id answers that it is unplugged.
 */
#define JOYERR_UNPLUGGED 167

int joyGetNumDevs(void)
{
    return 0;
}

int joySetCapture(void *hwnd, int id, int period, int changed)
{
    return JOYERR_UNPLUGGED;
}

int joyGetDevCapsW(int id, void *caps, int size)
{
    return JOYERR_UNPLUGGED;
}

int joyReleaseCapture(int id)
{
    return JOYERR_UNPLUGGED;
}
