/*
 * Stand-in for the vendor's native image-filter library AutoWB.dll (not available on this host).
 * Mono resolves DllImport("AutoWB.dll") to libAutoWB.so. Every entry point the code calls works
 * on 32-bit BGRA frames (width, height and stride in bytes as the callers pass them), cdecl.
 */
#include <string.h>

/* Copies count bytes from src to dest and returns dest (the live preview's frame copy). */
void *optimized_memcpy(void *dest, const void *src, int count)
{
    return memcpy(dest, src, (size_t)count);
}
