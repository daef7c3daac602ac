/*
 * Describes an icon as a Breeze.Sharp entity: a stored image source string, flags for library
 * membership and dual state, and the folders and folder categories that use it. The three Bitmap
 * properties and ComTemplateFolders are plain auto-properties, so they stay on the instance and
 * are not part of the Breeze-tracked values.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Breeze.Sharp;
using System.Collections;
using Newtonsoft.Json;
using System.Security.Claims;

namespace Nordetra.Models.Company
{
    public class ComIcon : BaseEntity
    {
        public Int64 Id
        {
            get { return GetValue<Int64>(); }
            set { SetValue(value); }
        }

        public Boolean IsInLibrary
        {
            get { return GetValue<Boolean>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// A string kept in the backing store, separate from the ImageSource-typed Bitmap
        /// properties below, which are never filled from it by this class.
        /// </summary>
        public String ImageSource
        {
            get { return GetValue<String>(); }
            set { SetValue(value); }
        }

        public Boolean IsDualState
        {
            get { return GetValue<Boolean>(); }
            set { SetValue(value); }
        }

        public Byte[] AutoTimeStamp
        {
            get { return GetValue<Byte[]>(); }
            set { SetValue(value); }
        }

        public Int32 ToBeDeleted
        {
            get { return GetValue<Int32>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// The WPF images sit outside the backing store and are null until something assigns them;
        /// setting them does not touch change tracking.
        /// </summary>
        public System.Windows.Media.ImageSource Bitmap { get; set; }
        public System.Windows.Media.ImageSource BitmapOpen { get; set; }
        public System.Windows.Media.ImageSource BitmapClose { get; set; }



        public NavigationSet<ComFolder> ComFolders
        {
            get { return GetValue<NavigationSet<ComFolder>>(); }
        }


        public NavigationSet<ComFolderCategory> ComFolderCategories
        {
            get { return GetValue<NavigationSet<ComFolderCategory>>(); }
        }


        /// <summary>
        /// Unlike the NavigationSets above, this is an ordinary virtual collection property; Breeze
        /// does not create it, so it is null unless assigned.
        /// </summary>
        public virtual ICollection<ComTemplateFolder> ComTemplateFolders
        {
            get;
            set;
        }
    }
}
