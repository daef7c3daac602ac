/*
 * Represents an external application as a Breeze.Sharp entity with a short code, a display name
 * and an enabled flag. It also exposes the attributes, features, folders, folder categories,
 * document classes and Windows folders related to it. The scalar values go through
 * GetValue/SetValue, and the six collections are read-only NavigationSets that Breeze fills from
 * the related entities.
 */
using System;
using System.Windows;
using Breeze.Sharp;
using Newtonsoft.Json;
using System.Security.Claims;

namespace Nordetra.Models.Company {
	public class ComExternalApplication : BaseEntity {

        public String Cd {
            get { return GetValue<String>(); }
            set { SetValue(value); }
        }

        public String Name {
            get { return GetValue<String>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// A bool cannot be null; an entity that never has this set reads false.
        /// </summary>
        public Boolean IsEnabled {
            get { return GetValue<Boolean>(); }
            set { SetValue(value); }
        }

        public Byte[] AutoTimeStamp {
            get { return GetValue<Byte[]>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// The navigation sets have getters only, so callers add or remove related entities in the
        /// existing set rather than replacing the collection.
        /// </summary>
        public NavigationSet<ComAttribute> ComAttributes {
            get { return GetValue<NavigationSet<ComAttribute>>(); }
        }

        public NavigationSet<ComExternalApplicationFeature> ComExternalApplicationFeatures {
            get { return GetValue<NavigationSet<ComExternalApplicationFeature>>(); }
        }

        public NavigationSet<ComFolder> ComFolders {
            get { return GetValue<NavigationSet<ComFolder>>(); }
        }

        public NavigationSet<ComFolderCategory> ComFolderCategories {
            get { return GetValue<NavigationSet<ComFolderCategory>>(); }
        }

        public NavigationSet<ComDocumentClass> ComDocumentClasses {
            get { return GetValue<NavigationSet<ComDocumentClass>>(); }
        }

        public NavigationSet<ComExternalApplicationWindowsFolder> ComExternalApplicationWindowsFolders {
            get { return GetValue<NavigationSet<ComExternalApplicationWindowsFolder>>(); }
        }

    }
}
