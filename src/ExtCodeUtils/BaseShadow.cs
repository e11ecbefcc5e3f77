/*
 * Base for wrappers that refer to an object without keeping it alive. For reference types, Owned
 * returns null once the target has been collected.
 */
using System;

namespace Torritix.Toad.SSMSAddin.ExtCodeUtils 
{
    public class BaseShadow<TOwned> 
	{
		public BaseShadow(TOwned townedObject)
        {
            wrOwned = new WeakReference(townedObject);
        }
        
        public TOwned Owned 
        {
            get 
            {
                return (TOwned) wrOwned.Target;
            }
        }

        private readonly WeakReference wrOwned;
    }
}
