/*
 * Provides static helpers for writing IFC-import property values onto Revit elements through
 * shared parameters. They make sure a shared parameter file exists, and they create text shared
 * parameters, grouped by property set, bound as instance parameters to an element's category.
 * Other helpers check existing bindings, write a string value according to a parameter's storage
 * type, find an element by IFC GUID, and fill an ImportProcessResult with property and element
 * names. IFC property names are mapped to Revit names through the shared
 * CyritorViewModel.PropertySetDictionary.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cyritor.Interface;
using Cyritor.Models;
using Cyritor.Revit.ExternalEventHandler;
using Cyritor.Shared;
using Cyritor.Shared.Classes;
using Cyritor.ViewModels;

namespace Cyritor.Revit.General
{
    public static class RevitParameterEditor
    {
        /// <summary>
        /// Keeps the application's current shared parameter file only when one is set and exists on
        /// disk. Otherwise it points the application at a file in the root directory, creating that
        /// file empty if needed.
        /// </summary>
        public static void SetSharedParamterFile(Autodesk.Revit.ApplicationServices.Application app)
        {
            if (!string.IsNullOrEmpty(app.SharedParametersFilename)
             && File.Exists(app.SharedParametersFilename)
               )
                return;
            var filePath = Path.Combine(Global.GetRootDirectory(), "EvsazoSharedParameters.txt");
            if (!File.Exists(filePath))
                File.Create(filePath).Close();
            app.SharedParametersFilename = filePath;
        }

        /// <summary>
        /// Returns true when the parameter is already bound to the element's category or when
        /// binding succeeds. Returns false when no shared parameter file can be opened.
        /// </summary>
        private static bool CreateSharedParameter(
            Document doc,
            ImportProcessResult property,
            Element element)
        {
            if (ShareParameterExists(property.NewPropertyName, doc, element.Category.Name))
                return true;
            var rvtApp = doc.Application;
            var openSharedParameterFile = rvtApp.OpenSharedParameterFile();

            if (openSharedParameterFile == null)
                return false;

            // The DefinitionGroup is named after the property set, and an existing group is reused
            // rather than created again.
            DefinitionGroup dg = openSharedParameterFile.Groups[property.PropertySetName] ?? openSharedParameterFile.Groups.Create(property.PropertySetName);

            // Reusing an existing definition keeps the shared parameter file from gaining a second
            // entry with the same name.
            var pdef = dg.Definitions[property.NewPropertyName];
            if (pdef == null)
            {
                ExternalDefinitionCreationOptions option =
                    new ExternalDefinitionCreationOptions(property.NewPropertyName, SpecTypeId.String.Text);
                pdef = dg.Definitions.Create(option);
            }

            // A parameter already bound to other categories keeps them and gets this one too.
            CategorySet cats = (doc.ParameterBindings[pdef] as ElementBinding)?.Categories ?? rvtApp.Create.NewCategorySet();
            // For example, a definition already bound to Walls that is now needed for a Door ends
            // up bound to both Walls and Doors.
            cats.Insert(element.Category);
            InstanceBinding binding = rvtApp.Create.NewInstanceBinding(cats);
            // Insert returns false when the definition is already bound, and ReInsert then
            // replaces that binding with the widened category set.
            if (!doc.ParameterBindings.Insert(pdef, binding))
                return doc.ParameterBindings.ReInsert(pdef, binding);

            return true;
        }

        /// <summary>
        /// Walks every binding in the document and compares definition names case-sensitively. Type
        /// bindings are skipped, so only an instance binding whose category set contains a category
        /// named categoryName gives true.
        /// </summary>
        private static bool ShareParameterExists(string paramName, Document doc, string categoryName)
        {
            BindingMap bindingMap = doc.ParameterBindings;
            DefinitionBindingMapIterator bindingEnumerator = bindingMap.ForwardIterator();
            bindingEnumerator.Reset();
            while (bindingEnumerator.MoveNext())
            {
                Definition definition = bindingEnumerator.Key;
                if (string.Compare(definition.Name, paramName) != 0)
                    continue;

                if (!(bindingMap[definition] is ElementBinding binding) || binding is TypeBinding)
                {
                    continue;
                }
                foreach (var category in binding.Categories)
                {
                    if (((Category)category).Name == categoryName)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Parses the text to match the parameter's storage: "2.5" on a Double parameter sets 2.5,
        /// while "abc" on an Integer parameter gives false. Null or read-only parameters, and
        /// ElementId or None storage, also give false.
        /// </summary>
        private static bool SetParameter(Parameter prop, string value)
        {
            if (prop == null || prop.IsReadOnly)
                return false;
            switch (prop.StorageType)
            {
                case StorageType.Double:
                    if (double.TryParse(value, out var doubleValue))
                        return prop.Set(doubleValue);
                    break;
                case StorageType.Integer:
                    if (int.TryParse(value, out var intValue))
                        return prop.Set(intValue);
                    break;
                case StorageType.String:
                    return prop.Set(value);
            }
            return false;
        }

        /// <summary>
        /// Uses the first id found for the GUID and returns null when none matches.
        /// </summary>
        private static Element GetElementByIFCGuid(string guid, Document doc)
        {
            var elementIds = RevitGetter.GetElementIds(new List<string> { guid }, doc);
            if (!elementIds.Any())
                return null;
            return doc.GetElement(elementIds.First());
        }

        private static ImportProcessResult InitialResult(PropertyDefinitionDto property)
        {

            return new ImportProcessResult()
            {
                PropertyName = property.PropertyName,
                PropertySetName = property.PropertySetName
            };
        }

        /// <summary>
        /// Collects only the writable instance parameters with Double, Integer or String storage,
        /// the kinds SetParameter can write.
        /// </summary>
        private static void AddRevitParameters(ImportProcessResult result, Element element, Document doc)
        {
            doc.GetElement(element.GetTypeId());
            ParameterSetIterator iterator = element.Parameters.ForwardIterator();
            while (iterator.MoveNext())
            {
                if (iterator.Current is Parameter parameter
                 && parameter.StorageType != StorageType.None
                 && parameter.StorageType != StorageType.ElementId
                 && !parameter.IsReadOnly)
                    result.RevitPropertyNames.Add(parameter.Definition.Name);
            }
        }

        /// <summary>
        /// Returns the first parameter of the element's type whose name matches exactly, or null
        /// when there is none.
        /// </summary>
        private static Parameter GetTypeParameter(string name, Element element, Document doc)
        {
            var elementType = doc.GetElement(element.GetTypeId()) as ElementType;
            foreach (Parameter parameter in elementType.Parameters)
            {
                if (parameter.Definition.Name == name)
                    return parameter;
            }
            return null;
        }

        /// <summary>
        /// Uses a mapped name only when the property set is known, its IfcElements include the
        /// component type, and a Properties entry has the same IFCProperty. The first such entry
        /// supplies RevitProperty. In every other case the IFC property name is returned unchanged.
        /// </summary>
        private static string GetRevitPropertyName(PropertyDefinitionDto property)
        {

            if (CyritorViewModel.PropertySetDictionary.ContainsKey(property.PropertySetName))
            {
                var propertySet = CyritorViewModel.PropertySetDictionary[property.PropertySetName];
                if (propertySet.IfcElements.Contains(property.ComponentType))
                {
                    var propertyMap = propertySet.Properties.FirstOrDefault(p => p.IFCProperty == property.PropertyName);
                    if (propertyMap != null)
                        return propertyMap.RevitProperty;
                }
            }
            return property.PropertyName;
        }

        /// <summary>
        /// The element name joins family and type with a space, so "Basic Wall" and "Generic 200"
        /// give "Basic Wall Generic 200".
        /// </summary>
        private static void SetRevitElementNames(Element element, Document doc, ImportProcessResult processResult)
        {
            var revitElementType = doc.GetElement(element.GetTypeId()) as ElementType;
            processResult.RevitFamilyName = revitElementType.FamilyName;
            processResult.RevitTypeName = revitElementType.Name;
            processResult.RevitElementName = revitElementType.FamilyName + " " + revitElementType.Name;
        }
    }
}
