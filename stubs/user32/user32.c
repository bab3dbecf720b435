/*
 * Stand-in for user32.dll's RegisterDeviceNotificationW, which Mono's user32 lacks.
 * The registration is accepted; this host never sends device-change notifications.
 */
static int registration;

void *RegisterDeviceNotificationW(void *recipient, void *filter, int flags)
{
    return &registration;
}
