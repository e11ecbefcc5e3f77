/*
 * Mirrors the hierarchies of the Object Explorer tree, reading them through reflection from a
 * non-public Hierarchies property located once in the static constructor. Each hierarchy is
 * wrapped in an ExplorerHierarchyShadow, kept in a dictionary under the same key. Synchronizing
 * compares the live dictionary with the cached one. On any difference it builds a fresh dictionary
 * of new wrappers and disposes all the old ones. Disposing this object disposes the wrappers it
 * still holds.
 */
using System;
using Torritix.Common.LiveTime;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Torritix.Toad.SSMSAddin.ExtCodeUtils;
using System.Collections.Generic;
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;

namespace Torritix.Toad.SSMSAddin.ObjectExplorer
{
    public sealed class ObjectExplorerControlShadow : BaseShadow<TreeView>, IDisposable
    {
        public ObjectExplorerControlShadow(TreeView treeView)
            : base(treeView)
        {
        }


        /// <returns>False - if the list of explorer-hierarchies is not changed, otherwise True</returns>
        public bool SynchronizeAndGetExplorerHierarchies(out IEnumerable<ExplorerHierarchyShadow> ieExplorerHierarchies)
        {
            // The cache is replaced, never edited, so comparing references before and after shows
            // whether anything changed.
            var condicsExplorerHierarchiesOld = _condicsExplorerHierarchies;
            var condicsExplorerHierarchiesCurrent = SynchronizeAndGetExplorerHierarchies();
            ieExplorerHierarchies = condicsExplorerHierarchiesCurrent.Values;

            // Example: the same keys mapping to the same objects keep the old dictionary and
            // return false, while one added key returns true.
            return !ReferenceEquals(condicsExplorerHierarchiesCurrent, condicsExplorerHierarchiesOld);
        }
        
        private ConcurrentDictionary<string, ExplorerHierarchyShadow> SynchronizeAndGetExplorerHierarchies()
        {
            IDictionary<string, IExplorerHierarchy> diExplorerHierarchiesRaw =
                (IDictionary<string, IExplorerHierarchy>)
                s_propertyInfoHierarchies.GetValue(Owned, null);

            KeyValuePair<string, ExplorerHierarchyShadow>[] kvpsExplorerHierarchiesCurrent = null;
            KeyValuePair<string, IExplorerHierarchy>[] kvpsExplorerHierarchiesNew = null;
            string[] asHierarchyKeysNew = null;

            // On the first call there is no cache, so the arrays stay null and the condition below
            // rebuilds at once.
            if (_condicsExplorerHierarchies != null)
            {
                kvpsExplorerHierarchiesNew = diExplorerHierarchiesRaw.ToArray();
                kvpsExplorerHierarchiesCurrent = _condicsExplorerHierarchies.ToArray();
            }
            
            // Rebuilds when there is no cache, the counts differ, or a cached key is missing from
            // the live set or maps to another object. Equal counts with every old key present mean
            // the key sets match.
            if (_condicsExplorerHierarchies == null
                || kvpsExplorerHierarchiesCurrent.Length != kvpsExplorerHierarchiesNew.Length
                || !kvpsExplorerHierarchiesCurrent.All(
                    explorerHierarchyShadowPar =>
                        {
                            bool bEqual;
                            int nIndex;

                            // The key array is built once, lazily, and captured by the lambda.
                            // Each lookup is a linear search.
                            if (asHierarchyKeysNew == null)
                            {
                                asHierarchyKeysNew = kvpsExplorerHierarchiesNew.Select(sKeyPar => sKeyPar.Key).ToArray();                                
                            }
                            
                            bool bKeyFound
                                    = (bEqual = 0 <= (nIndex = Array.IndexOf(asHierarchyKeysNew, explorerHierarchyShadowPar.Key)));

                            if (bKeyFound)
                            {
                                // Compares with the weakly held target. A collected hierarchy
                                // reads null and counts as changed.
                                bEqual = Equals(explorerHierarchyShadowPar.Value.Owned, kvpsExplorerHierarchiesNew[nIndex].Value);
                            }

                            return bEqual;
                        }
                    )
                )
            {
                var ieCreateArray = diExplorerHierarchiesRaw.Select(
                    (keyvpPar) => {
                        return new KeyValuePair<string, ExplorerHierarchyShadow>(keyvpPar.Key,
                                                                                 new ExplorerHierarchyShadow(keyvpPar.Value));
                               }
                    );

                // Every entry gets a new wrapper, even for hierarchies that did not change.
                _condicsExplorerHierarchies
                    = new ConcurrentDictionary<string, ExplorerHierarchyShadow>(ieCreateArray);

                // Delete old hierarchies as expired
                if (kvpsExplorerHierarchiesCurrent != null)
                {
                    // Old wrappers are disposed only after the new cache is in place.
                    ClearExplorerHierarchies(
                        kvpsExplorerHierarchiesCurrent.Select(
                        explorerHierarchyShadowPar=>explorerHierarchyShadowPar.Value));                    
                }
            }

            return _condicsExplorerHierarchies;
        }
        
        
        private static void ClearExplorerHierarchies(IEnumerable<ExplorerHierarchyShadow> ieExplorerHierarchies)
        {
            foreach (var explorerHierarchyIter in ieExplorerHierarchies)
            {
                // The empty using block exists only to call Dispose on each wrapper.
                using (explorerHierarchyIter)
                {
                }
            }
        }
        
        public Boolean IsDisposed
        {
            get { return _idisposingHelper.IsDisposing; }
        }
        
        public void Dispose()
        {
            // Goes through DisposingHelper, which calls back into the static Dispose below.
            // IsDisposed reports that helper's state.
            _idisposingHelper.Dispose(this, true);
        }

        private static void Dispose(ObjectExplorerControlShadow objectExplorerControlShadow, Boolean bNotFromFinalizer)
        {
            objectExplorerControlShadow.Dispose(bNotFromFinalizer);
        }
        

        private void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                var condicsExplorerHierarchies = _condicsExplorerHierarchies;

                if (condicsExplorerHierarchies != null)
                {
                    ClearExplorerHierarchies(condicsExplorerHierarchies.Values);
                }
            }
        }


        private readonly IDisposingHelper<ObjectExplorerControlShadow> _idisposingHelper
                                = DisposingHelper<ObjectExplorerControlShadow>.CreateInstance(
                                        true,
                                        ObjectExplorerControlShadow.Dispose
                                  );

        private ConcurrentDictionary<string,ExplorerHierarchyShadow> _condicsExplorerHierarchies;


        static ObjectExplorerControlShadow()
        {
            // Runs once per process. If the Object Explorer assembly is not loaded yet, this
            // throws and the type stays unusable afterwards.
            var assemblyObjectExplorer = ExtCodeUtils.ObjectExplorerHelper.GetAssembly_ObjectExplorer();

            s_typeObjectExplorerControl = assemblyObjectExplorer.GetType(TypeName_ObjectExplorerControl);

            // Hierarchies is a non-public instance property, hence these binding flags.
            s_propertyInfoHierarchies
                = s_typeObjectExplorerControl.GetProperty(
                        PropertyName_Hierarchies,
                        BindingFlags.Instance | BindingFlags.NonPublic
                    );
        }

        private const string TypeName_ObjectExplorerControl = "Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer.ObjectExplorerControl";
        private const string PropertyName_Hierarchies = "Hierarchies";


        private static Type s_typeObjectExplorerControl;
        private static PropertyInfo s_propertyInfoHierarchies;
    }
}
