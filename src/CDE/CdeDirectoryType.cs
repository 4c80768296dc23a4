namespace Flex.Desktop.Common.CDE
{
    public enum CdeDirectoryType
    {
        /// <summary>
        /// This allows to group other structural compartments togegther
        /// </summary>
        ORGANIZATIONAL = 0,
        /// <summary>
        /// This can be named by attribute and can contain only elements of same type
        /// </summary>
        ELEMENT_CONTAINER = 1,
    }
}
