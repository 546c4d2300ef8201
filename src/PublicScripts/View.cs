/*
 * Base for views: it registers itself with a view model and requires viewUpdate, which handles a
 * key with up to three data values, and initViewModel.
 */
using UnityEngine;

namespace PublicScripts
{
    public abstract class View : MonoBehaviourWrapper
    {
        public void addListener(ViewModel instance)
        {
            if (instance != null)
            {
                instance.addListener(this);    
            }
            
            
        }

        public abstract void viewUpdate(string notiString, object data1, object data2 = null, object data3 = null);
        
        public abstract void initViewModel();

        /// <summary>
        /// Declared without override, so it applies only when called through a View-typed
        /// reference.
        /// </summary>
        public string ToString()
        {
            return this.GetType() + "";
        }
    
    }
}
