/*
 * Hosts a MEF composition container and loads plugin assemblies into it. Run fixes the order: it
 * registers the harness as AppCore.ApplicationService and builds the container over an aggregate
 * catalog seeded with the harness and AppCore assemblies. It then lets the subclass add host setup
 * and catalogs, supplies a default logger, loads the plugins in StartInfo, initializes modules and
 * publishes load events. The container reads from the aggregate catalog, so plugin catalogs added
 * later become visible to it. A PluginsLoading wait handle in AppCore.PropertyBag is unsignaled
 * while plugins are composed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.ComponentModel.Composition.ReflectionModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Solution.Types.Logger;
using WelbeLio;
using WelbeLio.App;
using WelbeLio.Logger;
using WelbeLio.Plugins;
using WelbeLio.PubSub;
using WelbeLio.StateManager;

namespace Solution.Updater.Harness
{
    public abstract class MiteVelPluginHarness : IApplicationService
    {
        protected HarnessStartInfo StartInfo;
        private readonly AggregateCatalog _catalog;
        private LoggerEx _logger;
        private ModuleInitializer _moduleInitializer;

        protected MiteVelPluginHarness()
        {
            _catalog = new AggregateCatalog();
            // Created signaled with manual reset so waiters are not blocked before loading starts;
            // LoadPlugins resets it and sets it again.
            AppCore.PropertyBag.Add(@"PluginsLoading", new EventWaitHandle(true, EventResetMode.ManualReset));
        }

        public CompositionContainer Container { get; private set; }

        protected LoggerEx Logger
        {
            get
            {
                return _logger ?? (_logger = LoggerEx.Instance);
            }
        }

        /// <summary>
        /// GetExportedValue throws unless exactly one matching export exists; Container is null
        /// until Run has built it.
        /// </summary>
        public T GetInstanceOf<T>()
        {
            var result = Container.GetExportedValue<T>();
            return result;
        }

        public T GetInstanceOf<T>( string contractName )
        {
            return Container.GetExportedValue<T>( contractName );
        }

        public Lazy<T, TMetadata> GetInstanceOf<T, TMetadata>( string contractName )
        {
            return Container.GetExport<T, TMetadata>( contractName );
        }

        public List<T> GetManyInstancesOf<T>()
        {
            // Returns an empty list when nothing matches.
            return Container.GetExportedValues<T>().ToList();
        }

        /// <summary>
        /// After this, LoadPlugins can no longer find the handle the constructor added.
        /// </summary>
        public void Shutdown()
        {
            AppCore.PropertyBag.Remove("PluginsLoading");
        }

        public void Run( HarnessStartInfo startInfo )
        {
            StartInfo = startInfo;

            try
            {
                // Set first so parts composed in the following steps can reach the harness through
                // AppCore.
                AppCore.ApplicationService = this;

                ConfigureDefaultCatalogs( this._catalog );

                ConfigureHost();

                // configure additional catalogs
                ConfigureHostCatalogs( _catalog );

                // Runs after the host catalogs are added, so an ILogger the host supplies takes
                // precedence over the default.
                ConfigureDefaultServices();

                AppCore.StateManager = new WelbeLio.StateManager.StateManager();

                LoadPlugins();

                BeforePluginInitialization();

                InitializePlugins();

                PostPluginInitialization();
            }
            catch ( Exception ex )
            {
                // A failure skips all remaining steps; the exception is logged and not rethrown.
                Logger.ErrorException("Harness run failed", ex);
            }
        }

        private void LoadPlugins()
        {
            var pluginsLoadedHandle = (EventWaitHandle)AppCore.PropertyBag[@"PluginsLoading"];
            // The handle stays unsignaled while composing, and the finally block signals it even
            // when composition fails.
            pluginsLoadedHandle.Reset();

            try
            {
                // Only CompositionContractMismatchException is handled here; other exceptions
                // propagate to Run.
                ComposePlugin(_catalog);
            }
            catch ( CompositionContractMismatchException ex )
            {
                if ( Logger != null ) Logger.ErrorException( "Plugin initialization failed.", ex );
            }
            finally
            {
                pluginsLoadedHandle.Set();
            }
        }

        private void ComposePlugin( AggregateCatalog aggregateCatalog )
        {
            foreach ( var env in StartInfo.Plugins )
            {
                // Example: name Foo with an aspect whose string form is Bar gives FooBar.dll. If
                // that is not found, Foo\FooBar.dll is tried, which matches a Foo subfolder
                // anywhere under the root plugin folder.
                var pluginName = String.Format(@"{0}{1}.dll", env.PluginName, env.PluginAspect);
                Assembly assembly = LoadAssembly( pluginName );

                if ( assembly != null )
                {
                    Logger.Info( "Loading plugin {0}", pluginName );
                    LoadPlugin( assembly, aggregateCatalog );
                }
                else
                {
                    pluginName = Path.Combine(env.PluginName, pluginName);
                    assembly = LoadAssembly( pluginName );

                    if ( assembly != null )
                    {
                        Logger.Info( "Loading plugin {0}", pluginName );
                        LoadPlugin( assembly, aggregateCatalog );
                    }
                }
            }
        }

        private Assembly LoadAssembly( string pluginFileName )
        {
            // Reuses an already loaded assembly whose module file name matches case-insensitively;
            // a relative path such as Foo\FooBar.dll never matches here. If two loaded assemblies
            // match, SingleOrDefault throws.
            var loadedAssembly = AppDomain.CurrentDomain.GetAssemblies().SingleOrDefault(a => a.ManifestModule.ScopeName.ToLowerInvariant() == pluginFileName.ToLowerInvariant());
            if ( loadedAssembly != null )
            {
                return loadedAssembly;
            }

            string fullFolderPath;
            // A missing file is logged and yields null, so ComposePlugin moves on without that
            // plugin.
            if ( String.IsNullOrEmpty( pluginFileName ) || !FileExistsRecursive( StartInfo.RootPluginFolder, pluginFileName, out fullFolderPath ) )
            {
                // We cannot use Assert here, because this failure can occur in release version
                Logger.Error(string.Format("Couldn't find '{0}' under {1} tree!", pluginFileName, StartInfo.RootPluginFolder));
                return null;
            }

            string finalPath = Path.Combine( fullFolderPath, pluginFileName );
            Assembly newLoadedAssembly = Assembly.LoadFrom( finalPath );

            return newLoadedAssembly;
        }

        /// <summary>
        /// Searches depth-first, checking the current folder before its subfolders, and the first
        /// hit in enumeration order wins. Exceptions from Directory.GetDirectories, such as denied
        /// access, propagate.
        /// </summary>
        private bool FileExistsRecursive( string rootPath, string filename, out string foundFolder )
        {
            if ( File.Exists( Path.Combine( rootPath, filename ) ) )
            {
                foundFolder = rootPath;
                return true;
            }

            var directories = Directory.GetDirectories( rootPath );
            foreach ( var directory in directories )
            {
                if ( FileExistsRecursive( directory, filename, out foundFolder ) )
                {
                    return true;
                }
            }
            foundFolder = null;
            return false;
        }

        /// <summary>
        /// On the .NET Framework this attribute lets the catch blocks below also handle
        /// corrupted-state exceptions.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        private void LoadPlugin( Assembly assembly, AggregateCatalog aggregateCatalog )
        {
            try
            {
                Logger.Debug(string.Format("Loaded {0}", assembly.FullName));
                AssemblyCatalog assemblyCatalog = new AssemblyCatalog( assembly );
                Logger.Info(string.Format("Assembly catalog created", assemblyCatalog));

                // Adding to the aggregate catalog makes the plugin's exports available through
                // Container.
                aggregateCatalog.Catalogs.Add( assemblyCatalog );
                Logger.Trace("Assembly catalog added to container");

            }
            catch ( ReflectionTypeLoadException rtlex )
            {
                if ( Logger != null )
                {
                    Logger.ErrorException("ReflectionTypeLoaderException on plugin " + assembly.FullName, rtlex);

                    Logger.Error("=====================================");
                    var i = 1;
                    // Each loader exception is logged with a running number starting at 1.
                    foreach ( var exception in rtlex.LoaderExceptions )
                    {
                        Logger.ErrorException(String.Format("Exception {0}:", i++), exception);
                    }
                    Logger.Error("=====================================");
                }

            }
            catch ( Exception ex )
            {
                if ( Logger != null )
                    Logger.ErrorException("General Exception on plugin " + assembly.FullName, ex);
            }
        }

        protected virtual void BeforePluginInitialization()
        {
        }

        private void InitializePlugins()
        {
            // When this is off, plugins are loaded but their IModuleInit exports are never passed
            // to the initializer.
            if ( StartInfo.InitializePlugins )
            {
                _moduleInitializer = Container.GetExportedValue<ModuleInitializer>();
                var moduleInits = Container.GetExports<IModuleInit>().ToList();

                if ( moduleInits.Any() )
                {
                    _moduleInitializer.Initialize( moduleInits );
                }
            }
        }

        /// <summary>
        /// Publishes a load event addressed to the ModuleInitializer, then a general one marking
        /// initialization done; an override that skips base sends neither.
        /// </summary>
        protected virtual void PostPluginInitialization()
        {
            CrossModuleCommunication<PluginLoadXME>.Publish(new PluginLoadXME
            {
                EventTarget = @"ModuleInitializer",
                LoadEvent = true
            });

            CrossModuleCommunication<PluginLoadXME>.Publish(new PluginLoadXME
            {
                LoadEvent = true,
                InitializedEvent = true
            });
        }

        private void ConfigureDefaultCatalogs( AggregateCatalog catalog )
        {
            // MEF composition will discover any parts in the current assemblies and 
            // create an export for each one.
            catalog.Catalogs.Add( new AssemblyCatalog( typeof( MiteVelPluginHarness ).Assembly ) );
            catalog.Catalogs.Add( new AssemblyCatalog( typeof( AppCore ).Assembly ) );

            // Later steps, including ConfigureHost and ConfigureDefaultServices, rely on Container
            // being set here.
            Container = new CompositionContainer( catalog );
        }

        protected virtual void ConfigureDefaultServices()
        {
            // configure default services only if they are not already provided
            if ( !Container.GetExports<ILogger>().Any() )
            {
                // The BufferedLogger is itself resolved from the container, then registered as the
                // ILogger export.
                AttributedModelServices.ComposeExportedValue<ILogger>( Container, Container.GetExportedValue<BufferedLogger>() );
            }
        }

        protected abstract void ConfigureHost();

        protected abstract void ConfigureHostCatalogs( AggregateCatalog catalog );
    }
}
