/* Stand-in for Windows' COM activation (ole32), for the tests under Mono on Linux. No class is
   registered here, but Mono on x86-64 aborts the whole process when an activation fails, so
   every class activates to one object that answers no interface: callers then fail to cast or
   call it, as they fail where the class is missing. */
typedef struct Unknown { void **vtbl; } Unknown;

static int QueryInterface(Unknown *self, const void *iid, void **result)
{
    *result = 0;
    return (int)0x80004002; /* E_NOINTERFACE */
}

static unsigned int AddRef(Unknown *self)
{
    return 1;
}

static unsigned int Release(Unknown *self)
{
    return 1;
}

static void *vtable[] = { (void *)QueryInterface, (void *)AddRef, (void *)Release };
static Unknown object = { vtable };

int CoCreateInstance(const void *clsid, void *outer, unsigned int context, const void *iid, void **result)
{
    *result = &object;
    return 0;
}
