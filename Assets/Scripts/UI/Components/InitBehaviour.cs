/*
 * Base for components that run Initialize at Start and Shutdown on destroy; subclasses wrap a
 * reconfiguration in PreInit and PostInit, which shut down and re-initialize only once Start has
 * run.
 */
using UnityEngine;

public abstract class InitBehaviour : MonoBehaviour
{
    private bool initialized;

    protected void Start()
    {
        initialized = true;
        Initialize();
    }

    private void OnDestroy()
    {
        Shutdown();
    }

    protected void PreInit()
    {
        if (initialized)
            Shutdown();
    }

    protected void PostInit()
    {
        if (initialized)
            Initialize();
    }

    protected abstract void Initialize();
    protected abstract void Shutdown();
}
