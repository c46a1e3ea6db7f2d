using System;

namespace EvveRen.Annotations
{
    /// <summary>
    /// Enum that represents Assertion condition type.
    /// </summary>
    public enum AssertionConditionType
    {
        /// <summary> Parameter value can't be <c>null</c> </summary>
        IS_NOT_NULL = 3,
        /// <summary> Parameter value can be <c>null</c> </summary>
        IS_NULL = 2,
        /// <summary> Parameter value must be true </summary>
        IS_TRUE = 0,
        /// <summary> Parameter value must be false </summary>
        IS_FALSE = 1
    }

    /// <summary> Specifies the details of implicitly used symbol </summary>
    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary> Default value, it is equal to a combination of Access, Assign and InstantiatedWithFixedConstructorSignature </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        /// <summary> Symbol is accessed </summary>
        Access = 1,
        /// <summary> Symbol is assigned or modified </summary>
        Assign = 2,
        /// <summary> Symbol type is instantiated, there is no information about the constructor used </summary>
        InstantiatedNoFixedConstructorSignature = 8,
        /// <summary> Symbol type is instantiated, only fixed constructor usage is taken into account </summary>
        InstantiatedWithFixedConstructorSignature = 4
    }


    /// <summary> Specifies what is considered to be used implicitly when marked with an attribute </summary>
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        /// <summary> Members of entity marked with attribute are considered used </summary>
        Members = 2,
        /// <summary> Entity marked with attribute and all its members considered used </summary>
        WithMembers = Itself | Members,
        /// <summary> Entity marked with attribute is considered used </summary>
        Itself = 1,
        /// <summary> Default value, it is equal to Itself</summary>
        Default = Itself
    }

    /// <summary>
    /// Indicates the kind of parameter when using a <c>CollectionAccess</c> attribute.
    /// The kind of parameter can be used to specify if a parameter is intended only to read
    /// the collection or to also modify its contents.
    /// </summary>
    [Flags]
    public enum CollectionAccessType
    {
        /// <summary> Indicates it can neither change the collection nor its contents</summary>
        None = 0,
        /// <summary> Indicates that the parameter will only read the collection</summary>
        Read = 1,
        /// <summary> Indicates that the parameter will change the content of the collection</summary>
        ModifyExistingContent = 2,
        /// <summary>
        /// Value 6, which contains the ModifyExistingContent bit, so a
        /// HasFlag(ModifyExistingContent) test is also true for UpdatedContent.
        /// </summary>
        UpdatedContent = ModifyExistingContent | 4  // Indicates that the parameter can change content and size of the collection
    }

}
