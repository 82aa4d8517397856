/*
 * Declares plain data holders for DXF export: a named section with its text lines, and a list of
 * lines paired with an Index value.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using SmartDoorManagementSystem.Models;

namespace SmartDoorManagementSystem.Services
{
    public class DxfPart
    {
        public string SectionName;
        public List<string> Lines = new List<string>();
    }

    public static partial class DxfExportService
    {
        public struct IndexedEntity
        {
            public List<string> Lines;
            public int Index;
        }
    }
}
