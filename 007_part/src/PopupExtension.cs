/*
 * Base for components beside a Popup on the same object; Awake caches it and Open and Close
 * forward to it.
 */
using UnityEngine;


public class PopupExtension: MonoBehaviour
{
    protected Popup _popup;
    
    public bool IsOpen => _popup != null && _popup.Opened;

    protected virtual void Awake()
    {
        _popup = GetComponent<Popup>();
    }
    
    public virtual void Open()
    {
        _popup.Open();
    }
    
    public virtual void Close()
    {
        _popup.Close();
    }
}
