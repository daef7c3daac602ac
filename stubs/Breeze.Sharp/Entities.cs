// Stand-in for Breeze.Sharp entities (Breeze.Sharp): BaseEntity with its property store, EntityAspect (state,
// original values, attach/detach/delete/reject), NavigationSet and the entity states.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Breeze.Sharp
{
    [Flags]
    public enum EntityState
    {
        Detached = 1,
        Unchanged = 2,
        Added = 4,
        Deleted = 8,
        Modified = 16,
        AnyAddedModifiedOrDeleted = Added | Modified | Deleted,
        AllButDetached = Unchanged | Added | Deleted | Modified,
    }

    public static class EntityStateExtensions
    {
        public static bool IsAdded(this EntityState s) => s == EntityState.Added;
        public static bool IsModified(this EntityState s) => s == EntityState.Modified;
        public static bool IsDeleted(this EntityState s) => s == EntityState.Deleted;
        public static bool IsDetached(this EntityState s) => s == EntityState.Detached;
        public static bool IsUnchanged(this EntityState s) => s == EntityState.Unchanged;
        public static bool IsAddedModifiedOrDeleted(this EntityState s) => (s & EntityState.AnyAddedModifiedOrDeleted) != 0;
    }

    public interface IEntity : IEditableObject
    {
        EntityAspect EntityAspect { get; }
    }

    public interface IHasBackingStore
    {
        IDictionary<string, object> BackingStore { get; }
    }

    public class ValidationError
    {
        public ValidationError(string message, string propertyName = null) { Message = message; PropertyName = propertyName; }
        public string Message { get; }
        public string PropertyName { get; }
        public string Key => PropertyName;
        public override string ToString() => Message;
    }

    public class ValidationErrorCollection : Collection<ValidationError> { }

    /// <summary>The change-tracking side of an entity.</summary>
    public class EntityAspect
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        internal EntityManager LastManager;

        internal EntityAspect(BaseEntity entity) { Entity = entity; }

        public IEntity Entity { get; }
        EntityState _state = EntityState.Detached;

        /// <summary>Setting the state changes the tracking: Detached detaches, Unchanged accepts the current values.</summary>
        public EntityState EntityState
        {
            get => _state;
            set
            {
                if (value == _state) return;
                if (value == EntityState.Detached) { Detach(); return; }
                if (value == EntityState.Unchanged) OriginalValuesMap.Clear();
                if (_state == EntityState.Detached && value != EntityState.Detached && EntityManager == null && LastManager != null) { LastManager.AttachEntity(Entity, value); return; }
                _state = value;
            }
        }

        internal void SetState(EntityState state) => _state = state;
        public EntityManager EntityManager { get; internal set; }
        public EntityType EntityType => EntityType.For(Entity.GetType());
        public Dictionary<string, object> OriginalValuesMap { get; } = new Dictionary<string, object>();
        public ValidationErrorCollection ValidationErrors { get; } = new ValidationErrorCollection();
        public bool HasErrors => ValidationErrors.Count > 0;
        public bool IsDetached => EntityState == EntityState.Detached;
        public EntityKey EntityKey => new EntityKey(EntityType, EntityType.KeyProperties.Select(k => GetValue(k)).ToArray());

        public object GetValue(string propertyName) => Values.TryGetValue(propertyName, out var v) ? v : null;

        /// <summary>Checks the data-annotation rules of the entity's properties; the errors found also go to ValidationErrors.</summary>
        public IEnumerable<ValidationError> Validate()
        {
            // This checks data-annotation attributes only. Breeze.Sharp instead runs the
            // validators of the entity's type.
            ValidationErrors.Clear();
            var results = new List<ValidationResult>();
            Validator.TryValidateObject(Entity, new ValidationContext(Entity), results, true);
            foreach (var r in results) ValidationErrors.Add(new ValidationError(r.ErrorMessage, r.MemberNames.FirstOrDefault()));
            return ValidationErrors.ToList();
        }

        /// <summary>Puts the entity into the manager it last belonged to, in the given state.</summary>
        public void Attach(EntityState state)
        {
            var em = EntityManager ?? LastManager ?? throw new InvalidOperationException("The entity has never belonged to an EntityManager.");
            em.AttachEntity(Entity, state);
        }

        public void Detach() => EntityManager?.DetachEntity(Entity);

        /// <summary>Marks the entity deleted; a new (Added) entity is simply detached.</summary>
        public void Delete()
        {
            if (EntityState == EntityState.Added) Detach();
            else if (EntityState != EntityState.Detached) SetState(EntityState.Deleted);
        }

        public void SetModified()
        {
            if (EntityState == EntityState.Unchanged) SetState(EntityState.Modified);
        }

        /// <summary>Restores the original values; an added entity is detached.</summary>
        public void RejectChanges()
        {
            if (EntityState == EntityState.Added) { Detach(); return; }
            foreach (var kv in OriginalValuesMap) Values[kv.Key] = kv.Value;
            OriginalValuesMap.Clear();
            if (EntityState != EntityState.Detached) SetState(EntityState.Unchanged);
            ((BaseEntity)Entity).RaiseAllChanged();
        }

        public void AcceptChanges()
        {
            OriginalValuesMap.Clear();
            if (EntityState == EntityState.Deleted) EntityManager?.DetachEntity(Entity);
            else if (EntityState != EntityState.Detached) SetState(EntityState.Unchanged);
        }
    }

    public abstract class BaseEntity : IEntity, INotifyPropertyChanged
    {
        protected BaseEntity() { EntityAspect = new EntityAspect(this); }

        [Browsable(false)]
        public EntityAspect EntityAspect { get; }

        public event PropertyChangedEventHandler PropertyChanged;

        Dictionary<string, object> _editSnapshot;

        /// <summary>Keeps the current values so that CancelEdit can restore them.</summary>
        public void BeginEdit() => _editSnapshot = new Dictionary<string, object>(EntityAspect.Values);

        public void EndEdit() => _editSnapshot = null;

        public void CancelEdit()
        {
            if (_editSnapshot == null) return;
            EntityAspect.Values.Clear();
            foreach (var kv in _editSnapshot) EntityAspect.Values[kv.Key] = kv.Value;
            _editSnapshot = null;
            RaiseAllChanged();
        }

        protected T GetValue<T>([CallerMemberName] string propertyName = null)
        {
            if (EntityAspect.Values.TryGetValue(propertyName, out var v) && v != null) return (T)v;
            if (typeof(INavigationSet).IsAssignableFrom(typeof(T)))
            {
                var set = (INavigationSet)Activator.CreateInstance(typeof(T));
                set.Owner = this;
                EntityAspect.Values[propertyName] = set;
                return (T)set;
            }
            return default(T);
        }

        protected void SetValue(object value, [CallerMemberName] string propertyName = null)
        {
            var aspect = EntityAspect;
            aspect.Values.TryGetValue(propertyName, out var old);
            if (Equals(old, value)) return;
            bool isData = !(value is IEntity) && !(value is INavigationSet) && !(old is IEntity);
            if (isData && aspect.EntityState == EntityState.Unchanged || isData && aspect.EntityState == EntityState.Modified)
            {
                if (!aspect.OriginalValuesMap.ContainsKey(propertyName)) aspect.OriginalValuesMap[propertyName] = old;
                aspect.SetState(EntityState.Modified);
            }
            aspect.Values[propertyName] = value;
            if (value is IEntity related && aspect.EntityManager != null)
            {
                // Setting a navigation also sets its foreign key, e.g. Actor -> ActorSid / ComFolder -> ComFolderId.
                var relatedKey = related.EntityAspect.EntityType.KeyProperties.FirstOrDefault();
                // The foreign key is guessed from the property name, and only while the entity has
                // a manager. Breeze.Sharp takes it from the navigation's metadata instead.
                foreach (var fk in new[] { propertyName + relatedKey, propertyName + "Id", propertyName + "Sid" })
                {
                    var p = GetType().GetProperty(fk);
                    if (p != null && p.CanWrite && relatedKey != null) { p.SetValue(this, related.EntityAspect.GetValue(relatedKey)); break; }
                }
            }
            OnPropertyChanged(propertyName);
        }

        protected virtual void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        internal void RaiseAllChanged() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
    }

    internal interface INavigationSet
    {
        IEntity Owner { get; set; }
        void AddFromServer(object entity);
    }

    /// <summary>The related entities of a one-to-many navigation.</summary>
    public class NavigationSet<T> : ObservableCollection<T>, INavigationSet where T : IEntity
    {
        public IEntity Owner { get; set; }

        void INavigationSet.AddFromServer(object entity)
        {
            if (!Contains((T)entity)) Add((T)entity);
        }
    }
}
