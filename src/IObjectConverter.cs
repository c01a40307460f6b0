using System;

[System.CodeDom.Compiler.GeneratedCode(@"simple-json", @"1.0.0")]
public interface IObjectConverter
{
    bool TryConvertValue(object value, out object result);

    object ConvertValue(object value, Type type);
}
