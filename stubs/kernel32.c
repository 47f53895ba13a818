/* Stand-in for the two Windows calls EncodePointer and DecodePointer, which the module imports
   from KERNEL32.dll. A pointer is encoded by XOR with a cookie drawn once, when the library loads. */
#include <stdint.h>
#include <time.h>
#include <unistd.h>

static uintptr_t cookie;

__attribute__((constructor)) static void draw_cookie(void)
{
    cookie = ((uintptr_t)time(NULL) ^ ((uintptr_t)getpid() << 16) ^ (uintptr_t)&cookie) | 1;
}

void *EncodePointer(void *ptr)
{
    return (void *)((uintptr_t)ptr ^ cookie);
}

void *DecodePointer(void *ptr)
{
    return (void *)((uintptr_t)ptr ^ cookie);
}
