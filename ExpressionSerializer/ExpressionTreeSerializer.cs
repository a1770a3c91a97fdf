/*
 * Turns LINQ expression trees into XML through an XmlWriter and rebuilds them from an XmlReader.
 * Serialize picks a ToXml overload by node kind. Each overload writes one element and writes its
 * children by calling back into Serialize. Member chains that end in a constant, such as a
 * captured local, are evaluated on the spot and written as constants. On read,
 * DeserializeExpression scans forward to the next known element and hands off to a reader for that
 * kind, which recurses the same way. A shared list of lambda parameters makes every reference
 * resolve to the one ParameterExpression its lambda declares, and methods are stored as a type
 * plus UniqueName text and found again by comparing that text.
 */
namespace ExpressionSerializer
{
    #region

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reflection;
    using System.Xml;

    #endregion

    /// <summary>
    /// Element and attribute names shared by the writer and the reader. A change here changes the
    /// format on both sides, so XML written with the old names is no longer recognised.
    /// Expression.Type and Parameter.Type are both "type", and constants use the Parameter one.
    /// </summary>
    public class ExpressionTreeSerializerConstants
    {
        #region Constants

        public class Expression
        {
            #region Public Fields

            public static string Body = "Body";

            /// <summary>
            /// Attribute holding the ExpressionType name, parsed back with Enum.Parse for binary
            /// and unary nodes.
            /// </summary>
            public static string NodeType = "nodeType";

            /// <summary>
            /// Wrapper element around each lambda parameter and around a unary operand.
            /// </summary>
            public static string Parameters = "Parameters";

            /// <summary>
            /// Attribute holding an assembly-qualified type name, which Type.GetType must be able
            /// to resolve on the reading side.
            /// </summary>
            public static string Type = "type";

            #endregion
        }

        public class UnaryExpression
        {
            #region Public Fields

            public static string Name = "UnaryExpression";

            #endregion
        }

        public class MethodCallExpression
        {
            #region Public Fields

            public static string Name = "MethodCallExpression";

            public static string Arguments = "Arguments";

            public static string Argument = "Argument";

            /// <summary>
            /// Attribute for the assembly-qualified name of the method's ReflectedType, whose
            /// public members are searched on read.
            /// </summary>
            public static string MethodType = "methodType";

            /// <summary>
            /// Attribute holding the UniqueName text used to pick the method among that type's
            /// members.
            /// </summary>
            public static string MethodName = "methodName";
            
            public static string Object = "Object";

            /// <summary>
            /// Written only for generic methods. Each GenericParameter child carries one type
            /// argument, and they are passed in order to MakeGenericMethod.
            /// </summary>
            public static string GenericParameters = "GenericParameters";
            public static string GenericParameter = "GenericParameter";
            #endregion
        }

        public class MemberExpression
        {
            #region Public Fields

            public static string Name = "MemberExpression";

            public static string Expression = "Expression";

            public static string Member = "member";

            #endregion
        }

        public class ConditionalExpression
        {
            #region Public Fields

            public static string Name = "ConditionalExpression";

            public static string Test = "Test";

            public static string IfTrue = "IfTrue";

            public static string IfFalse = "IfFalse";

            #endregion
        }

        public class BinaryExpression
        {
            #region Public Fields

            public static string Name = "BinaryExpression";

            public static string Left = "Left";

            public static string Right = "Right";

            #endregion
        }

        public class LambdaExpression
        {
            #region Public Fields

            public static string Name = "LambdaExpression";

            public static string Body = "Body";

            #endregion
        }

        public class Constant
        {
            #region Public Fields

            public static string Name = "Constant";

            /// <summary>
            /// Written as an attribute, not an element, and only for non-null values. Its absence
            /// is read back as a null constant.
            /// </summary>
            public static string Value = "Value";

            #endregion
        }

        public class Parameter
        {
            #region Public Fields

            public static string Name = "Parameter";

            /// <summary>
            /// The parameter's name, which is also the key that matches body references to the
            /// lambda's declaration on read.
            /// </summary>
            public static string ParameterName = "name";

            public static string Type = "type";

            #endregion
        }

        #endregion
    }

    public static class ExpressionTreeSerializer
    {
        #region Public Methods and Operators

        /// <summary>
        /// Builds the text that identifies a method among its type's public members: each parameter
        /// type followed by ", ", then a space and the name. For String.Contains(string) this gives
        /// "System.String,  Contains" with two spaces. A parameterless method, or any member that
        /// is not a method, gives just " Name".
        /// </summary>
        public static string UniqueName(this MemberInfo method)
        {
            var uniqueName = string.Empty;
            if (method is MethodInfo)
            {
                ParameterInfo[] pi;
                // A constructed method such as Where<Region> is described by its generic
                // definition, so the text equals that of the open definition GetMembers returns on
                // read. The types are printed with ToString because FullName is null for types
                // containing generic parameters.
                if (((MethodInfo)method).IsGenericMethod)
                {
                    pi = ((MethodInfo)method).GetGenericMethodDefinition().GetParameters();
                    for (int i = 0; i < pi.Length; i++)
                    {
                        uniqueName += pi[i].ParameterType + ", ";
                    }
                }
                else
                {
                    pi = ((MethodInfo)method).GetParameters();
                    foreach (ParameterInfo p in pi)
                    {
                        uniqueName += p.ParameterType.FullName + ", ";
                    }
                }
            }
            uniqueName += " " + method.Name;
            return uniqueName;
        }

        /// <summary>
        /// Writes a call as its result type, node type, the method's type and UniqueName, then any
        /// generic type arguments, then each argument wrapped in an Argument element. An Object
        /// element with the instance follows only for non-static calls. The reader identifies these
        /// groups by element name, so their order is not relied on, but arguments are rebuilt in
        /// the order written.
        /// </summary>
        public static void ToXml(this MethodCallExpression callExpr, XmlWriter writer)
        {
            writer.WriteStartElement(ExpressionTreeSerializerConstants.MethodCallExpression.Name);
            writer.WriteAttributeString(
                ExpressionTreeSerializerConstants.Expression.Type, callExpr.Type.AssemblyQualifiedName);
            writer.WriteAttributeString(
                ExpressionTreeSerializerConstants.Expression.NodeType, callExpr.NodeType.ToString());
            // The method is looked up again among the public members of ReflectedType, so it must
            // be public there for the read to find it.
            writer.WriteAttributeString(
                ExpressionTreeSerializerConstants.MethodCallExpression.MethodType, callExpr.Method.ReflectedType.AssemblyQualifiedName);
            
            writer.WriteAttributeString(ExpressionTreeSerializerConstants.MethodCallExpression.MethodName, UniqueName(callExpr.Method));

            if (callExpr.Method.IsGenericMethod)
            {
                writer.WriteStartElement(ExpressionTreeSerializerConstants.MethodCallExpression.GenericParameters);
                foreach (Type genericType in callExpr.Method.GetGenericArguments())
                {
                    writer.WriteElementString(ExpressionTreeSerializerConstants.MethodCallExpression.GenericParameter,
                        genericType.AssemblyQualifiedName);
                }
                writer.WriteEndElement();
            }
            
            writer.WriteStartElement(ExpressionTreeSerializerConstants.MethodCallExpression.Arguments);
            foreach (Expression argument in callExpr.Arguments)
            {
                writer.WriteStartElement(ExpressionTreeSerializerConstants.MethodCallExpression.Argument);
                Serialize(argument, writer);
                
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            
            if (callExpr.Object != null)
            {
                writer.WriteStartElement(ExpressionTreeSerializerConstants.MethodCallExpression.Object);
                Serialize(callExpr.Object, writer);
                
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// A member with no object (a static field or property), or whose chain of objects bottoms
        /// out in a constant, is evaluated here instead of being written structurally. That covers
        /// a captured local read from the compiler's closure object. The member is compiled into a
        /// parameterless lambda and invoked, and only the value is written. For r =&gt; r.RegionID
        /// == id, the right side becomes a Constant holding id's current value while r.RegionID
        /// stays a MemberExpression.
        /// </summary>
        public static void ToXml(this MemberExpression memExpr, XmlWriter writer)
        {
            if (memExpr.Expression == null || GetLastExpressionTreeLeaf(memExpr) is ConstantExpression)
            {
                var lambda = Expression.Lambda(memExpr);

                var result = lambda.Compile().DynamicInvoke();
                // Typing the constant with memExpr.Type keeps the member's declared type even when
                // the result is null or of a derived runtime type.
                Serialize(Expression.Constant(result, memExpr.Type), writer);
            }
            else
            {
                // Only the member name is stored; the reader looks it up as a property or field on
                // the type of the rebuilt object.
                writer.WriteStartElement(ExpressionTreeSerializerConstants.MemberExpression.Name);
                writer.WriteAttributeString(ExpressionTreeSerializerConstants.MemberExpression.Member, memExpr.Member.Name);
                writer.WriteStartElement(ExpressionTreeSerializerConstants.MemberExpression.Expression);
                Serialize(memExpr.Expression, writer);
                
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Writes test, true branch and false branch, each in its named wrapper, in that order. The
        /// reader takes them strictly by position, not by wrapper name.
        /// </summary>
        public static void ToXml(this ConditionalExpression condExpr, XmlWriter writer)
        {
            writer.WriteStartElement(ExpressionTreeSerializerConstants.ConditionalExpression.Name);
            writer.WriteAttributeString(
                ExpressionTreeSerializerConstants.Expression.Type, condExpr.Type.AssemblyQualifiedName);

            writer.WriteStartElement(ExpressionTreeSerializerConstants.ConditionalExpression.Test);
            Serialize(condExpr.Test, writer);
            writer.WriteEndElement();
            writer.WriteStartElement(ExpressionTreeSerializerConstants.ConditionalExpression.IfTrue);
            Serialize(condExpr.IfTrue, writer);
            writer.WriteEndElement();
            writer.WriteStartElement(ExpressionTreeSerializerConstants.ConditionalExpression.IfFalse);
            Serialize(condExpr.IfFalse, writer);
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Parameters are written before the body, so on read they are already in the shared
        /// context when references inside the body are met. Each parameter gets its own Parameters
        /// wrapper.
        /// </summary>
        public static void ToXml(this LambdaExpression lamExpr, XmlWriter writer)
        {
            writer.WriteStartElement(ExpressionTreeSerializerConstants.LambdaExpression.Name);
            writer.WriteAttributeString(
                ExpressionTreeSerializerConstants.Expression.Type, lamExpr.Type.AssemblyQualifiedName);

            foreach (ParameterExpression parameterExpression in lamExpr.Parameters)
            {
                writer.WriteStartElement(ExpressionTreeSerializerConstants.Expression.Parameters);
                ToXml(parameterExpression, writer);
                
                writer.WriteEndElement();
            }

            writer.WriteStartElement(ExpressionTreeSerializerConstants.LambdaExpression.Body);
            Serialize(lamExpr.Body, writer);
            
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Method attributes appear only when the node uses an operator method. Examples are
        /// String.op_Equality behind string == string and String.Concat behind string + string.
        /// Without them the reader lets MakeBinary choose the operator from the node type.
        /// </summary>
        public static void ToXml(this BinaryExpression binExpr, XmlWriter writer)
        {
            writer.WriteStartElement(ExpressionTreeSerializerConstants.BinaryExpression.Name);
            writer.WriteAttributeString(
                ExpressionTreeSerializerConstants.Expression.NodeType, binExpr.NodeType.ToString());
            writer.WriteAttributeString(
                ExpressionTreeSerializerConstants.Expression.Type, binExpr.Type.AssemblyQualifiedName);
            if (binExpr.Method != null)
            {
                writer.WriteAttributeString(
                    ExpressionTreeSerializerConstants.MethodCallExpression.MethodType, binExpr.Method.ReflectedType.AssemblyQualifiedName);
                writer.WriteAttributeString(ExpressionTreeSerializerConstants.MethodCallExpression.MethodName, UniqueName(binExpr.Method));
            }
            
            // Left is written before Right and read back by position in the same order.
            writer.WriteStartElement(ExpressionTreeSerializerConstants.BinaryExpression.Left);
            Serialize(binExpr.Left, writer);
            writer.WriteEndElement();
            
            writer.WriteStartElement(ExpressionTreeSerializerConstants.BinaryExpression.Right);
            Serialize(binExpr.Right, writer);
            
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the value as text in an attribute, omitting it when null, plus the constant's
        /// static type. A non-string sequence also gets one child Constant per item, typed by that
        /// item's runtime type. Its Value attribute then holds the sequence's ToString text, which
        /// the reader only checks for being non-null.
        /// </summary>
        public static void ToXml(this ConstantExpression consExpr, XmlWriter writer)
        {
            writer.WriteStartElement(ExpressionTreeSerializerConstants.Constant.Name);
            // Invariant culture matches the invariant parse on the reading side; for example 1.5m
            // is written as "1.5" whatever the writer's locale.
            if (consExpr.Value != null)
                writer.WriteAttributeString(ExpressionTreeSerializerConstants.Constant.Value, Convert.ToString(consExpr.Value, CultureInfo.InvariantCulture));
            writer.WriteAttributeString(
                ExpressionTreeSerializerConstants.Parameter.Type, consExpr.Type.AssemblyQualifiedName);
            if (consExpr.Value is IEnumerable && !(consExpr.Value is string))
                foreach (object item in (IEnumerable)consExpr.Value)
                    ToXml(Expression.Constant(item), writer);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes node type and result type, with the single operand inside a Parameters wrapper
        /// element.
        /// </summary>
        public static void ToXml(this UnaryExpression unExpr, XmlWriter writer)
        {
            writer.WriteStartElement(ExpressionTreeSerializerConstants.UnaryExpression.Name);
            writer.WriteAttributeString(
                ExpressionTreeSerializerConstants.Expression.NodeType, unExpr.NodeType.ToString());
            writer.WriteAttributeString(
                ExpressionTreeSerializerConstants.Expression.Type, unExpr.Type.AssemblyQualifiedName);
            
            writer.WriteStartElement(ExpressionTreeSerializerConstants.Expression.Parameters);
            Serialize(unExpr.Operand, writer);
            
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Written both where a lambda declares a parameter and wherever the body references it. On
        /// read, both forms are resolved by name against the shared context.
        /// </summary>
        public static void ToXml(this ParameterExpression paramExpr, XmlWriter writer)
        {
            writer.WriteStartElement(ExpressionTreeSerializerConstants.Parameter.Name);
            writer.WriteAttributeString(
                ExpressionTreeSerializerConstants.Parameter.ParameterName, paramExpr.Name);
            writer.WriteAttributeString(
                ExpressionTreeSerializerConstants.Parameter.Type, paramExpr.Type.AssemblyQualifiedName);
            
            writer.WriteEndElement();
        }

        /// <summary>
        /// Dispatches on the node's runtime class. Expression&lt;TDelegate&gt; is a
        /// LambdaExpression, so a whole typed lambda takes the first branch. Other kinds, such as
        /// New, NewArrayInit or Invoke nodes, throw NotSupportedException naming the node type.
        /// </summary>
        public static void Serialize(Expression expression, XmlWriter writer)
        {
            if (expression is LambdaExpression)
            {
                ToXml((LambdaExpression)expression, writer);
            }
            else if (expression is BinaryExpression)
            {
                ToXml((BinaryExpression)expression, writer);
            }
            else if (expression is UnaryExpression)
            {
                ToXml((UnaryExpression)expression, writer);
            }
            else if (expression is ParameterExpression)
            {
                ToXml((ParameterExpression)expression, writer);
            }
            else if (expression is ConstantExpression)
            {
                ToXml((ConstantExpression)expression, writer);
            }
            else if (expression is ConditionalExpression)
            {
                ToXml((ConditionalExpression)expression, writer);
            }
            else if (expression is MethodCallExpression)
            {
                ToXml((MethodCallExpression)expression, writer);
            }
            else if (expression is MemberExpression)
            {
                ToXml((MemberExpression)expression, writer);
            }
            else
            {
                throw new NotSupportedException("The " + expression.NodeType + " expression cannot be serialized.");
            }
        }

        /// <summary>
        /// Follows one path down the tree: a lambda's body, a binary node's left side, a unary
        /// operand, a conditional's true branch, a call's object or else its first argument, and a
        /// member's object. It stops at a parameter or a constant. The member writer uses the
        /// result to decide whether a chain such as a captured local on its closure constant can be
        /// evaluated now.
        /// </summary>
        private static Expression GetLastExpressionTreeLeaf(Expression expression)
        {
            var lambda = expression as LambdaExpression;
            if (lambda != null)
                return GetLastExpressionTreeLeaf(lambda.Body);

            var binary = expression as BinaryExpression;
            if (binary != null)
                return GetLastExpressionTreeLeaf(binary.Left);

            var unary = expression as UnaryExpression;
            if (unary != null)
                return GetLastExpressionTreeLeaf(unary.Operand);

            var param = expression as ParameterExpression;
            if (param != null)
                return param;

            var constant = expression as ConstantExpression;
            if (constant != null)
                return constant;

            var condition = expression as ConditionalExpression;
            if (condition != null)
                return GetLastExpressionTreeLeaf(condition.IfTrue);

            var call = expression as MethodCallExpression;
            if (call != null && call.Object != null)
                return GetLastExpressionTreeLeaf(call.Object);
            if (call != null)
                foreach (var argument in call.Arguments)
                    return GetLastExpressionTreeLeaf(argument);
            
            var mem = expression as MemberExpression;
            if (mem != null)
                return GetLastExpressionTreeLeaf(mem.Expression);

            // Reached for null input, such as the null object of a static member, and for node
            // kinds not followed above.
            return null;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Reads the first expression found from the reader's current position, starting with an
        /// empty parameter context. Returns null when the input ends before any known expression
        /// element.
        /// </summary>
        public static Expression DeserializeExpression(System.Xml.XmlReader reader)
        {
            return DeserializeExpression(reader, new List<ParameterExpression>());
        }

        /// <summary>
        /// Collects the method attributes first, then reads until this call's own end tag,
        /// dispatching on child element names. Nested calls consume their own end tags, so the loop
        /// stops at the right one. Arguments are collected in document order and must match the
        /// method's parameters in count and type for Expression.Call to succeed.
        /// </summary>
        private static Expression DeserializeMethodCallExpression(System.Xml.XmlReader reader, List<ParameterExpression> context)
        {
            string methodType = null;
            string methodName = null;
            Expression obj = null;
            
            var arguments = new List<Expression>();
            var genericTypes = new List<Type>();
            
            reader.MoveToAttribute(ExpressionTreeSerializerConstants.Expression.Type);
            reader.MoveToAttribute(ExpressionTreeSerializerConstants.Expression.NodeType);

            if (reader.MoveToAttribute(ExpressionTreeSerializerConstants.MethodCallExpression.MethodType))
                methodType = reader.Value;

            if (reader.MoveToAttribute(ExpressionTreeSerializerConstants.MethodCallExpression.MethodName))
                methodName = reader.Value;
            

            while (reader.Read() && (reader.Name != ExpressionTreeSerializerConstants.MethodCallExpression.Name || reader.NodeType != XmlNodeType.EndElement))
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == ExpressionTreeSerializerConstants.MethodCallExpression.Argument)
                    {
                        arguments.Add(DeserializeExpression(reader, context));
                    }
                    else if (reader.Name == ExpressionTreeSerializerConstants.MethodCallExpression.Object)
                    {
                        obj = DeserializeExpression(reader, context);
                    }
                    else if (reader.Name == ExpressionTreeSerializerConstants.MethodCallExpression.GenericParameter)
                    {
                        // Moves from the GenericParameter start tag to its text node, whose value
                        // is the assembly-qualified type name.
                        reader.Read();
                        genericTypes.Add(Type.GetType(reader.Value));
                    }
                }
            }

            // Takes the first public member of the stored type whose UniqueName text equals the
            // stored name by ordinal comparison. First throws InvalidOperationException when none
            // does.
            var method =
               (MethodInfo)
               Type.GetType(methodType).GetMembers().First(
               met =>
                 string.Compare(ExpressionTreeSerializer.UniqueName(met), methodName, StringComparison.Ordinal) == 0);

            // A match is the open generic definition, so it is closed with the type arguments read
            // earlier; for example Where with [Region] gives Where<Region>.
            if (method.IsGenericMethod)
                method = method.MakeGenericMethod(genericTypes.ToArray());
            return Expression.Call(obj, method, arguments.ToArray());
        }

        /// <summary>
        /// Reads three child expressions strictly in the order written: test, true branch, false
        /// branch. Each Read steps off the previous position, and DeserializeExpression then skips
        /// the wrapper element to reach the expression inside.
        /// </summary>
        private static ConditionalExpression DeserializeConditionalExpression(
            System.Xml.XmlReader reader, 
            List<ParameterExpression> context)
        {
            Expression test = null;
            Expression ifTrue = null;
            Expression ifFalse = null;

            reader.MoveToAttribute(ExpressionTreeSerializerConstants.Expression.Type);

            reader.Read();
            test = DeserializeExpression(reader, context);
            
            reader.Read();
            ifTrue = DeserializeExpression(reader, context);

            reader.Read();
            ifFalse = DeserializeExpression(reader, context);
            
            reader.Read();
            return Expression.Condition(test, ifTrue, ifFalse);
        }

        /// <summary>
        /// Reads until this lambda's end tag. Each declared parameter is pushed onto the shared
        /// context as it is read, so references inside the later Body resolve to those very
        /// objects. A body holding a different parameter object of the same name would not be bound
        /// to the lambda.
        /// </summary>
        private static LambdaExpression DeserializeLambdaExpression(System.Xml.XmlReader reader, List<ParameterExpression> context)
        {
            Expression body = null;
            Type type = null;
            var parameters = new List<ParameterExpression>();

            if (reader.MoveToAttribute(ExpressionTreeSerializerConstants.Expression.Type))
            {
                type = Type.GetType(reader.Value);
            }

            while (reader.Read() && (reader.NodeType != XmlNodeType.EndElement || reader.Name != ExpressionTreeSerializerConstants.LambdaExpression.Name))
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == ExpressionTreeSerializerConstants.LambdaExpression.Body)
                    {
                        body = DeserializeExpression(reader, context);
                    }
                    else if (reader.Name == ExpressionTreeSerializerConstants.Parameter.Name)
                    {
                        var param = DeserializeParameterExpression(reader, context);
                        parameters.Add(param);
                        context.Add(param);

                    }
                }
            }

            // Removes every context entry that is one of the objects this lambda collected, so
            // they are not visible to sibling expressions read afterwards.
            context.RemoveAll(p => parameters.Contains(p));

            // type is the delegate type the writer recorded, so a Func<Region, bool> predicate
            // comes back as Expression<Func<Region, bool>>.
            return Expression.Lambda(type, body, parameters);
        }

        /// <summary>
        /// The node type defaults to Add when the attribute is absent. When the writer recorded an
        /// operator method, it is found again by its UniqueName among the public members of the
        /// stored type. Otherwise MakeBinary, called with liftToNull false, picks the operator from
        /// the node type and operand types.
        /// </summary>
        private static BinaryExpression DeserializeBinaryExpression(System.Xml.XmlReader reader, List<ParameterExpression> context)
        {
            ExpressionType nodeType = ExpressionType.Add;
            Expression left = null;
            Expression right = null;
            MethodInfo method = null;
            
            if (reader.MoveToAttribute(ExpressionTreeSerializerConstants.Expression.NodeType))
                nodeType = (ExpressionType)Enum.Parse(
                    typeof(ExpressionType), reader.Value);
            
            reader.MoveToAttribute(ExpressionTreeSerializerConstants.Expression.Type);

            if (reader.MoveToAttribute(ExpressionTreeSerializerConstants.MethodCallExpression.MethodType))
            {
                var methodType = Type.GetType(reader.Value);
                reader.MoveToAttribute(ExpressionTreeSerializerConstants.MethodCallExpression.MethodName);
                var methodName = reader.Value;
                method = (MethodInfo)methodType.GetMembers().First(
                    met => string.Compare(ExpressionTreeSerializer.UniqueName(met), methodName, StringComparison.Ordinal) == 0);
            }

            // Left then right, by position. Each Read steps past the current node, and
            // DeserializeExpression skips the Left or Right wrapper to the expression inside.
            reader.Read();
            left = DeserializeExpression(reader, context);
            
            reader.Read();
            right = DeserializeExpression(reader, context);

            reader.Read();
            return Expression.MakeBinary(nodeType, left, right, false, method);
        }

        /// <summary>
        /// Reads the object expression that follows and rebuilds the access with
        /// Expression.PropertyOrField. That call searches the object's type by name and throws
        /// ArgumentException if neither a property nor a field matches. Static members do not reach
        /// this path, because the writer turns them into constants.
        /// </summary>
        private static MemberExpression DeserializeMemberExpression(
            System.Xml.XmlReader reader, 
            List<ParameterExpression> context)
        {
            Expression exp = null;
            string memName = null;
            
            if (reader.MoveToAttribute(ExpressionTreeSerializerConstants.MemberExpression.Member))
            {
                memName = reader.Value;
            }
            
            reader.Read();
            exp = DeserializeExpression(reader, context);

            reader.Read();
            return Expression.PropertyOrField(exp, memName);
        }

        /// <summary>
        /// Rebuilds the node from its node type, result type and single operand. The type is what
        /// Convert and TypeAs nodes convert to, for example int? when an int is widened for
        /// comparison with a nullable.
        /// </summary>
        private static UnaryExpression DeserializeUnaryExpression(System.Xml.XmlReader reader, List<ParameterExpression> currentParameters)
        {
            ExpressionType nodeType = ExpressionType.Add;
            System.Type type = null;
            Expression operand = null;

            if (reader.MoveToAttribute(ExpressionTreeSerializerConstants.Expression.NodeType))
            {
                nodeType = (ExpressionType)Enum.Parse(
                    typeof(ExpressionType), reader.Value);
            }

            if (reader.MoveToAttribute(ExpressionTreeSerializerConstants.Expression.Type))
            {
                type = System.Type.GetType(reader.Value);
            }

            reader.Read();
            operand = DeserializeExpression(reader, currentParameters);

            reader.Read();
            return Expression.MakeUnary(nodeType, operand, type);
        }

        /// <summary>
        /// Returns the context entry with the same name when one exists, so a reference in a lambda
        /// body yields the declared instance. Only when none matches is a new ParameterExpression
        /// made from the written name and type. Matching is ordinal and the first entry wins.
        /// </summary>
        private static ParameterExpression DeserializeParameterExpression(System.Xml.XmlReader reader, List<ParameterExpression> context)
        {
            string parameterName = null;
            System.Type type = null;
            
            if (reader.MoveToAttribute(ExpressionTreeSerializerConstants.Parameter.ParameterName))
                parameterName = reader.Value;

            if (reader.MoveToAttribute(ExpressionTreeSerializerConstants.Parameter.Type))
                type = System.Type.GetType(reader.Value);

            // The writer emits Parameter as an empty element, so this single Read moves past it
            // and leaves no end tag for the caller.
            reader.Read();

            var parameter = context.Find(param => string.Compare(param.Name, parameterName, StringComparison.Ordinal) == 0);
            return parameter ?? Expression.Parameter(type, parameterName);
        }
        
        /// <summary>
        /// Reads value text and type, then any nested item constants, then builds the value; a
        /// missing value attribute means null. For a sequence type, items are copied into an array
        /// of the element type. The array is used as is when the declared type accepts it, as int[]
        /// or IEnumerable&lt;int&gt; do. Otherwise it is passed to the type's constructor, so a
        /// List&lt;int&gt; holding 1 and 2 becomes new List&lt;int&gt;(new[] { 1, 2 }).
        /// </summary>
        private static ConstantExpression DeserializeConstantExpression(System.Xml.XmlReader reader)
        {
            string val = null;
            System.Type type = null;
            
            if (reader.MoveToAttribute(ExpressionTreeSerializerConstants.Constant.Value))
                val = reader.Value;

            if (reader.MoveToAttribute(ExpressionTreeSerializerConstants.Parameter.Type))
                type = System.Type.GetType(reader.Value);

            // Returns from the attribute node to the element so that IsEmptyElement reports on the
            // element itself. A constant written without items is self-closing and has no end tag
            // to skip.
            reader.MoveToElement();
            var hasItems = !reader.IsEmptyElement;
            reader.Read();
            var items = new ArrayList();
            // Each item is a nested Constant element read recursively. The loop stops at the first
            // non-element node, this constant's end tag, which the Read below steps past.
            while (hasItems && reader.NodeType == XmlNodeType.Element)
                items.Add(DeserializeConstantExpression(reader).Value);
            if (hasItems)
                reader.Read();

            if (val == null)
                return Expression.Constant(null, type);
            if (typeof(IEnumerable).IsAssignableFrom(type) && type != typeof(string))
            {
                var array = Array.CreateInstance(type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0], items.Count);
                items.CopyTo(array);
                return Expression.Constant(type.IsInstanceOfType(array) ? array : Activator.CreateInstance(type, array), type);
            }
            // Enums and types that are not IConvertible, such as Guid or nullable types, are
            // parsed by their TypeDescriptor converter from invariant text. IConvertible types
            // such as int, decimal, DateTime and string go through Convert.ChangeType with the
            // invariant culture, matching how the writer formatted them.
            return
              Expression.Constant(
                type.IsEnum || !typeof(IConvertible).IsAssignableFrom(type)
                    ? TypeDescriptor.GetConverter(type).ConvertFromInvariantString(val)
                    : Convert.ChangeType(val, type, CultureInfo.InvariantCulture),
                type);
        }

        /// <summary>
        /// Reads forward node by node and dispatches on the first start element whose name is a
        /// known expression kind. Wrapper elements such as Left, Body or Argument, text nodes and
        /// end tags are passed over. That scanning lets the per-kind readers step loosely with Read
        /// before calling here. Returns null if the input ends first.
        /// </summary>
        private static Expression DeserializeExpression(System.Xml.XmlReader reader, List<ParameterExpression> context)
        {
            while (reader.Read() )
            {
                if (reader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    if (reader.Name == ExpressionTreeSerializerConstants.LambdaExpression.Name)
                        return DeserializeLambdaExpression(reader, context);
                    if (reader.Name == ExpressionTreeSerializerConstants.BinaryExpression.Name)
                        return DeserializeBinaryExpression(reader, context);
                    if (reader.Name == ExpressionTreeSerializerConstants.UnaryExpression.Name)
                        return DeserializeUnaryExpression(reader, context);
                    if (reader.Name == ExpressionTreeSerializerConstants.Parameter.Name)
                        return DeserializeParameterExpression(reader, context);
                    if (reader.Name == ExpressionTreeSerializerConstants.Constant.Name)
                        return DeserializeConstantExpression(reader);
                    if (reader.Name == ExpressionTreeSerializerConstants.ConditionalExpression.Name)
                        return DeserializeConditionalExpression(reader, context);
                    if (reader.Name == ExpressionTreeSerializerConstants.MethodCallExpression.Name)
                        return DeserializeMethodCallExpression(reader, context);
                    if (reader.Name == ExpressionTreeSerializerConstants.MemberExpression.Name)
                        return DeserializeMemberExpression(reader, context);
                }
            }
            return null;
        }

        #endregion
    }
}
