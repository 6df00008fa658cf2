/*
 * Pairs a sort direction (Type) with the field it applies to (FieldType).
 */
using System;

namespace DCAndroidPort.Models
{
    class SortFilterModel
    {
        public SortByType Type { get; set; }
        public SortFieldType FieldType { get; set; }
    }
}
