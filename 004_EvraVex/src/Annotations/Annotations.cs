using System;

namespace EvraVex.Annotations
{
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        /// <summary>
        /// An enum member may refer to a later member, so Default equals 1, the same as Itself.
        /// </summary>
        Default = Itself,//                 1,
        Itself = 1,
        Members = 2,
        /// <summary>
        /// The value is 3, both bits.
        /// </summary>
        WithMembers = Members + Itself,//   3,
    }

    [Flags]
    public enum CollectionAccessType
    {
        /// <summary>Indicates that the marked method is unable to access or modify collections.</summary>
        None = 0,

        /// <summary>
        /// The value is 1.
        /// </summary>
        Read = None + 1,

        /// <summary>Indicates that the marked method is able to modify the existing collection content.</summary>
        ModifyExistingContent = 2,

        /// <summary>Indicates that the marked method is able to modify the collection reference.</summary>
        UpdatedContent = ModifyExistingContent + 4,
    }

    /// <summary>
    /// These values are not flags and are meant to be used one at a time.
    /// </summary>
    public enum AssertionConditionType
    {
        /// <summary>Indicates that the marked parameter should be evaluated as true.</summary>
        IS_TRUE = 0,

        /// <summary>Indicates that the marked parameter should be evaluated as false.</summary>
        IS_FALSE = 1,

        /// <summary>Indicates that the marked parameter should be evaluated as null value.</summary>
        IS_NULL = 2,

        /// <summary>Indicates that the marked parameter should be evaluated as not null value.</summary>
        IS_NOT_NULL = 3,
    }

    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// The value is 7, the first three kinds. It excludes
        /// InstantiatedNoFixedConstructorSignature (8).
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,//7,
        /// <summary>Only entity marked with attribute considered used.</summary>
        Access = 1,
        /// <summary>Indicates implicit assignment to a member.</summary>
        Assign = 2,
        /// <summary>
        /// Indicates implicit instantiation of a type with fixed constructor signature.
        /// That means any unused constructor parameters won't be reported as such.
        /// </summary>
        InstantiatedWithFixedConstructorSignature = 4,
        /// <summary>Indicates implicit instantiation of a type.</summary>
        InstantiatedNoFixedConstructorSignature = 8,
    }
}
