// Part of the replacement for the package EntityFramework6.Npgsql (not served): turns EF6 command trees into
// PostgreSQL SQL, for what the program's LINQ queries, inserts, updates and deletes produce.
// - Identifiers are double-quoted with the exact case of the mapping.
// - The schema of the mapping (e.g. "dbo") is dropped: tables are named unqualified and found through the
//   search_path, i.e. in the schema "public" where the MPPA schema script creates them.
// - Every relational node becomes (part of) a SELECT; when a node cannot be merged into the SELECT below it,
//   that SELECT is wrapped as a sub-query. Apply becomes JOIN LATERAL.
// - Sorting keeps SQL Server's order of NULLs (first when ascending).
// - In inserts/updates/deletes, EF gives the values as constants: they are sent as Npgsql parameters.
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Npgsql
{
    internal sealed class NpgsqlSqlGenerator
    {
        // What an expression stands for in SQL: a single SQL expression, or a record of named parts
        // (the row of a table, of a join, of a projection).
        private abstract class Sym
        {
        }

        private sealed class Leaf : Sym
        {
            public readonly string Sql;

            public Leaf(string sql)
            {
                Sql = sql;
            }
        }

        private sealed class Rec : Sym
        {
            public readonly List<KeyValuePair<string, Sym>> Fields = new List<KeyValuePair<string, Sym>>();

            public void Add(string name, Sym value)
            {
                Fields.Add(new KeyValuePair<string, Sym>(name, value));
            }

            public Sym Get(string name)
            {
                foreach (var field in Fields)
                {
                    if (field.Key == name)
                    {
                        return field.Value;
                    }
                }
                throw new InvalidOperationException("No column " + name + " in the row.");
            }
        }

        private sealed class Select
        {
            public string From;          // text after FROM; null for none
            public Sym Row;              // what a variable bound to the input row stands for
            public bool IsJoin;
            public List<KeyValuePair<string, string>> Columns;  // select list (name, sql); null: all of Row
            public Sym Shape;            // output shape, leaves hold the column names (with Columns)
            public bool Distinct;
            public string Where;
            public string GroupBy;
            public string OrderBy;
            public string Limit;
            public bool WithTies;
            public string Offset;

            public bool IsBare
            {
                get
                {
                    return Columns == null && !Distinct && Where == null && GroupBy == null && OrderBy == null && Limit == null && Offset == null;
                }
            }

            // Filter, Sort, Skip and GroupBy can be added to this SELECT without a sub-query.
            public bool TakesFilter
            {
                get { return Columns == null && !Distinct && GroupBy == null && Limit == null && Offset == null; }
            }
        }

        private readonly Dictionary<string, Sym> variables = new Dictionary<string, Sym>();
        private int aliasCount;
        private int columnCount;
        private bool constantsAsParameters;

        // Parameters made from constants (inserts, updates, deletes).
        public readonly List<NpgsqlParameter> Parameters = new List<NpgsqlParameter>();

        public string Generate(DbCommandTree tree)
        {
            var query = tree as DbQueryCommandTree;
            if (query != null)
            {
                return Render(Rel(query.Query));
            }
            constantsAsParameters = true;
            var insert = tree as DbInsertCommandTree;
            if (insert != null)
            {
                return Insert(insert);
            }
            var update = tree as DbUpdateCommandTree;
            if (update != null)
            {
                return Update(update);
            }
            var delete = tree as DbDeleteCommandTree;
            if (delete != null)
            {
                return Delete(delete);
            }
            throw new NotSupportedException("Command tree " + tree.CommandTreeKind + " is not supported.");
        }

        #region Inserts, updates, deletes

        private string BindTarget(DbExpressionBinding target)
        {
            var set = ((DbScanExpression)target.Expression).Target;
            var row = new Rec();
            foreach (var property in set.ElementType.Members.OfType<EdmProperty>())
            {
                row.Add(property.Name, new Leaf(Quote(property.Name)));
            }
            Bind(target.VariableName, row);
            return TableName(set);
        }

        private string Returning(DbExpression returning)
        {
            if (returning == null)
            {
                return "";
            }
            var row = (Rec)Scalar(returning);
            return " RETURNING " + string.Join(", ", row.Fields.Select(f => ((Leaf)f.Value).Sql + " AS " + Quote(f.Key)));
        }

        private string Insert(DbInsertCommandTree tree)
        {
            var sql = new StringBuilder("INSERT INTO ");
            sql.Append(BindTarget(tree.Target));
            var clauses = tree.SetClauses.Cast<DbSetClause>().ToList();
            if (clauses.Count == 0)
            {
                sql.Append(" DEFAULT VALUES");
            }
            else
            {
                sql.Append(" (").Append(string.Join(", ", clauses.Select(c => Quote(((DbPropertyExpression)c.Property).Property.Name)))).Append(")");
                sql.Append(" VALUES (").Append(string.Join(", ", clauses.Select(c => Sql(c.Value)))).Append(")");
            }
            sql.Append(Returning(tree.Returning));
            return sql.ToString();
        }

        private string Update(DbUpdateCommandTree tree)
        {
            var table = BindTarget(tree.Target);
            var clauses = tree.SetClauses.Cast<DbSetClause>().ToList();
            var where = tree.Predicate == null ? "" : " WHERE " + Sql(tree.Predicate);
            if (clauses.Count == 0)
            {
                if (tree.Returning != null)
                {
                    // Nothing to change, only store-generated values to read back.
                    var row = (Rec)Scalar(tree.Returning);
                    return "SELECT " + string.Join(", ", row.Fields.Select(f => ((Leaf)f.Value).Sql + " AS " + Quote(f.Key))) + " FROM " + table + where;
                }
                // Nothing to change: touch the row so that the row count is reported.
                var key = Quote(((DbScanExpression)tree.Target.Expression).Target.ElementType.KeyMembers[0].Name);
                return "UPDATE " + table + " SET " + key + " = " + key + where;
            }
            var sql = new StringBuilder("UPDATE ");
            sql.Append(table).Append(" SET ");
            sql.Append(string.Join(", ", clauses.Select(c => Quote(((DbPropertyExpression)c.Property).Property.Name) + " = " + Sql(c.Value))));
            sql.Append(where);
            sql.Append(Returning(tree.Returning));
            return sql.ToString();
        }

        private string Delete(DbDeleteCommandTree tree)
        {
            var table = BindTarget(tree.Target);
            return "DELETE FROM " + table + (tree.Predicate == null ? "" : " WHERE " + Sql(tree.Predicate));
        }

        #endregion

        #region Relational expressions

        private Select Rel(DbExpression e)
        {
            switch (e.ExpressionKind)
            {
                case DbExpressionKind.Scan:
                    return Scan((DbScanExpression)e);
                case DbExpressionKind.Filter:
                    return Filter((DbFilterExpression)e);
                case DbExpressionKind.Project:
                    return Project((DbProjectExpression)e);
                case DbExpressionKind.Sort:
                    return Sort((DbSortExpression)e);
                case DbExpressionKind.Skip:
                    return Skip((DbSkipExpression)e);
                case DbExpressionKind.Limit:
                    return Limit((DbLimitExpression)e);
                case DbExpressionKind.Distinct:
                    return Distinct((DbDistinctExpression)e);
                case DbExpressionKind.InnerJoin:
                case DbExpressionKind.LeftOuterJoin:
                case DbExpressionKind.FullOuterJoin:
                    return Join((DbJoinExpression)e);
                case DbExpressionKind.CrossJoin:
                    return CrossJoin((DbCrossJoinExpression)e);
                case DbExpressionKind.CrossApply:
                case DbExpressionKind.OuterApply:
                    return Apply((DbApplyExpression)e);
                case DbExpressionKind.GroupBy:
                    return GroupBy((DbGroupByExpression)e);
                case DbExpressionKind.UnionAll:
                    return SetOperation((DbBinaryExpression)e, "UNION ALL");
                case DbExpressionKind.Intersect:
                    return SetOperation((DbBinaryExpression)e, "INTERSECT");
                case DbExpressionKind.Except:
                    return SetOperation((DbBinaryExpression)e, "EXCEPT");
                case DbExpressionKind.NewInstance:
                    return Collection((DbNewInstanceExpression)e);
                default:
                    throw new NotSupportedException("Expression " + e.ExpressionKind + " is not supported as a relation.");
            }
        }

        private Select Scan(DbScanExpression e)
        {
            var alias = NewAlias();
            var row = new Rec();
            foreach (var property in e.Target.ElementType.Members.OfType<EdmProperty>())
            {
                row.Add(property.Name, new Leaf(alias + "." + Quote(property.Name)));
            }
            return new Select { From = TableName(e.Target) + " AS " + alias, Row = row };
        }

        private Select Filter(DbFilterExpression e)
        {
            var select = Rel(e.Input.Expression);
            if (!select.TakesFilter)
            {
                select = Wrap(select);
            }
            string predicate;
            using (Bind(e.Input.VariableName, select.Row))
            {
                predicate = Sql(e.Predicate);
            }
            select.Where = select.Where == null ? predicate : "(" + select.Where + ") AND (" + predicate + ")";
            return select;
        }

        private Select Project(DbProjectExpression e)
        {
            var select = Rel(e.Input.Expression);
            if (select.Columns != null || select.Distinct)
            {
                select = Wrap(select);
            }
            using (Bind(e.Input.VariableName, select.Row))
            {
                SetColumns(select, Scalar(e.Projection));
            }
            return select;
        }

        private Select Sort(DbSortExpression e)
        {
            var select = Rel(e.Input.Expression);
            if (!select.TakesFilter)
            {
                select = Wrap(select);
            }
            using (Bind(e.Input.VariableName, select.Row))
            {
                select.OrderBy = OrderBy(e.SortOrder);
            }
            return select;
        }

        private Select Skip(DbSkipExpression e)
        {
            var select = Rel(e.Input.Expression);
            if (!select.TakesFilter)
            {
                select = Wrap(select);
            }
            using (Bind(e.Input.VariableName, select.Row))
            {
                select.OrderBy = OrderBy(e.SortOrder);
            }
            select.Offset = Sql(e.Count);
            return select;
        }

        private Select Limit(DbLimitExpression e)
        {
            var select = Rel(e.Argument);
            if (select.Limit != null)
            {
                select = Wrap(select);
            }
            select.Limit = Sql(e.Limit);
            select.WithTies = e.WithTies;
            return select;
        }

        private Select Distinct(DbDistinctExpression e)
        {
            var select = Rel(e.Argument);
            if (select.Distinct || select.Limit != null || select.Offset != null)
            {
                select = Wrap(select);
            }
            select.OrderBy = null;
            EnsureColumns(select);
            select.Distinct = true;
            return select;
        }

        private Select Join(DbJoinExpression e)
        {
            var left = FromItem(Rel(e.Left.Expression), true);
            var right = FromItem(Rel(e.Right.Expression), false);
            string condition;
            using (Bind(e.Left.VariableName, left.Row))
            using (Bind(e.Right.VariableName, right.Row))
            {
                condition = Sql(e.JoinCondition);
            }
            string kind;
            switch (e.ExpressionKind)
            {
                case DbExpressionKind.InnerJoin: kind = " INNER JOIN "; break;
                case DbExpressionKind.LeftOuterJoin: kind = " LEFT OUTER JOIN "; break;
                default: kind = " FULL OUTER JOIN "; break;
            }
            var row = new Rec();
            row.Add(e.Left.VariableName, left.Row);
            row.Add(e.Right.VariableName, right.Row);
            return new Select { From = left.From + kind + right.From + " ON " + condition, Row = row, IsJoin = true };
        }

        private Select CrossJoin(DbCrossJoinExpression e)
        {
            var row = new Rec();
            var from = new StringBuilder();
            for (var i = 0; i < e.Inputs.Count; i++)
            {
                var item = FromItem(Rel(e.Inputs[i].Expression), i == 0);
                row.Add(e.Inputs[i].VariableName, item.Row);
                if (i > 0)
                {
                    from.Append(" CROSS JOIN ");
                }
                from.Append(item.From);
            }
            return new Select { From = from.ToString(), Row = row, IsJoin = true };
        }

        private Select Apply(DbApplyExpression e)
        {
            var left = FromItem(Rel(e.Input.Expression), true);
            Select right;
            using (Bind(e.Input.VariableName, left.Row))
            {
                right = Wrap(Rel(e.Apply.Expression));
            }
            var row = new Rec();
            row.Add(e.Input.VariableName, left.Row);
            row.Add(e.Apply.VariableName, right.Row);
            var from = e.ExpressionKind == DbExpressionKind.CrossApply
                ? left.From + " CROSS JOIN LATERAL " + right.From
                : left.From + " LEFT OUTER JOIN LATERAL " + right.From + " ON TRUE";
            return new Select { From = from, Row = row, IsJoin = true };
        }

        private Select GroupBy(DbGroupByExpression e)
        {
            var select = Rel(e.Input.Expression);
            if (!select.TakesFilter)
            {
                select = Wrap(select);
            }
            select.OrderBy = null;
            var rowType = (RowType)((CollectionType)e.ResultType.EdmType).TypeUsage.EdmType;
            var columns = new List<KeyValuePair<string, string>>();
            var shape = new Rec();
            var keys = new List<string>();
            var index = 0;
            using (Bind(e.Input.VariableName, select.Row))
            using (Bind(e.Input.GroupVariableName, select.Row))
            {
                foreach (var key in e.Keys)
                {
                    var sql = Sql(key);
                    // PostgreSQL reads a bare constant in GROUP BY as a column number.
                    keys.Add(IsConstant(key) ? "CAST(" + sql + " AS " + StoreTypeName(key.ResultType) + ")" : sql);
                    var name = rowType.Properties[index++].Name;
                    columns.Add(new KeyValuePair<string, string>(name, sql));
                    shape.Add(name, new Leaf(name));
                }
                foreach (var aggregate in e.Aggregates)
                {
                    var name = rowType.Properties[index++].Name;
                    columns.Add(new KeyValuePair<string, string>(name, Aggregate(aggregate)));
                    shape.Add(name, new Leaf(name));
                }
            }
            select.Columns = columns;
            select.Shape = shape;
            select.GroupBy = keys.Count == 0 ? null : string.Join(", ", keys);
            return select;
        }

        private string Aggregate(DbAggregate aggregate)
        {
            var function = aggregate as DbFunctionAggregate;
            if (function == null)
            {
                throw new NotSupportedException("Group aggregates are not supported.");
            }
            string name;
            switch (function.Function.Name)
            {
                case "Count":
                case "BigCount": name = "COUNT"; break;
                case "Sum": name = "SUM"; break;
                case "Min": name = "MIN"; break;
                case "Max": name = "MAX"; break;
                case "Avg": name = "AVG"; break;
                default: throw new NotSupportedException("Aggregate " + function.Function.Name + " is not supported.");
            }
            var argument = function.Arguments.Count == 0 ? "*" : Sql(function.Arguments[0]);
            return "CAST(" + name + "(" + (function.Distinct ? "DISTINCT " : "") + argument + ") AS " + StoreTypeName(function.ResultType) + ")";
        }

        private Select SetOperation(DbBinaryExpression e, string operation)
        {
            var left = Rel(e.Left);
            var right = Rel(e.Right);
            EnsureColumns(left);
            EnsureColumns(right);
            var alias = NewAlias();
            return new Select
            {
                From = "((" + Render(left) + ") " + operation + " (" + Render(right) + ")) AS " + alias,
                Row = MapShape(left.Shape, alias)
            };
        }

        private Select Collection(DbNewInstanceExpression e)
        {
            if (!(e.ResultType.EdmType is CollectionType))
            {
                throw new NotSupportedException("Expression NewInstance of " + e.ResultType.EdmType.Name + " is not a relation.");
            }
            if (e.Arguments.Count == 1 && e.Arguments[0].ExpressionKind == DbExpressionKind.Element)
            {
                // Exactly one row: the first row of the input, or a row of NULLs when the input is empty.
                var input = Rel(((DbElementExpression)e.Arguments[0]).Argument);
                if (input.Limit != null)
                {
                    input = Wrap(input);
                }
                input.Limit = "1";
                var inner = Wrap(input);
                return new Select { From = "(SELECT 1) AS " + NewAlias() + " LEFT OUTER JOIN LATERAL " + inner.From + " ON TRUE", Row = inner.Row, IsJoin = true };
            }
            if (e.Arguments.Count == 0)
            {
                throw new NotSupportedException("Empty collections are not supported.");
            }
            var rows = new List<string>();
            Sym shape = null;
            foreach (var argument in e.Arguments)
            {
                var select = new Select();
                SetColumns(select, Scalar(argument));
                shape = shape ?? select.Shape;
                rows.Add(Render(select));
            }
            var alias = NewAlias();
            return new Select { From = "(" + string.Join(" UNION ALL ", rows) + ") AS " + alias, Row = MapShape(shape, alias) };
        }

        // Constant keys do not change the order (and PostgreSQL reads a bare constant as a column number): left out.
        private string OrderBy(IList<DbSortClause> keys)
        {
            var order = keys.Where(k => !IsConstant(k.Expression))
                .Select(k => Sql(k.Expression) + (k.Ascending ? " ASC NULLS FIRST" : " DESC NULLS LAST")).ToList();
            return order.Count == 0 ? null : string.Join(", ", order);
        }

        private static bool IsConstant(DbExpression e)
        {
            return e.ExpressionKind == DbExpressionKind.Constant || e.ExpressionKind == DbExpressionKind.Null || e.ExpressionKind == DbExpressionKind.ParameterReference;
        }

        #endregion

        #region Scalar expressions

        private string Sql(DbExpression e)
        {
            var leaf = Scalar(e) as Leaf;
            if (leaf == null)
            {
                throw new NotSupportedException("Expression " + e.ExpressionKind + " of type " + e.ResultType.EdmType.Name + " is not a single value.");
            }
            return leaf.Sql;
        }

        private Sym Scalar(DbExpression e)
        {
            switch (e.ExpressionKind)
            {
                case DbExpressionKind.Constant:
                    return new Leaf(Constant((DbConstantExpression)e));
                case DbExpressionKind.Null:
                    return new Leaf("CAST(NULL AS " + StoreTypeName(e.ResultType) + ")");
                case DbExpressionKind.ParameterReference:
                    return new Leaf("@" + ((DbParameterReferenceExpression)e).ParameterName);
                case DbExpressionKind.VariableReference:
                    {
                        var name = ((DbVariableReferenceExpression)e).VariableName;
                        Sym value;
                        if (!variables.TryGetValue(name, out value))
                        {
                            throw new InvalidOperationException("Variable " + name + " is not bound.");
                        }
                        return value;
                    }
                case DbExpressionKind.Property:
                    {
                        var property = (DbPropertyExpression)e;
                        var instance = Scalar(property.Instance) as Rec;
                        if (instance == null)
                        {
                            throw new NotSupportedException("Property " + property.Property.Name + " of a single value.");
                        }
                        return instance.Get(property.Property.Name);
                    }
                case DbExpressionKind.NewInstance:
                    {
                        var structural = e.ResultType.EdmType as StructuralType;
                        if (structural == null)
                        {
                            throw new NotSupportedException("Expression NewInstance of " + e.ResultType.EdmType.Name + " is not a single value.");
                        }
                        var members = structural.Members.OfType<EdmProperty>().ToList();
                        var arguments = ((DbNewInstanceExpression)e).Arguments;
                        var row = new Rec();
                        for (var i = 0; i < arguments.Count; i++)
                        {
                            row.Add(members[i].Name, Scalar(arguments[i]));
                        }
                        return row;
                    }
                case DbExpressionKind.Equals:
                    return Comparison(e, "=");
                case DbExpressionKind.NotEquals:
                    return Comparison(e, "<>");
                case DbExpressionKind.LessThan:
                    return Comparison(e, "<");
                case DbExpressionKind.LessThanOrEquals:
                    return Comparison(e, "<=");
                case DbExpressionKind.GreaterThan:
                    return Comparison(e, ">");
                case DbExpressionKind.GreaterThanOrEquals:
                    return Comparison(e, ">=");
                case DbExpressionKind.And:
                    return Comparison(e, "AND");
                case DbExpressionKind.Or:
                    return Comparison(e, "OR");
                case DbExpressionKind.Not:
                    return new Leaf("(NOT " + Sql(((DbNotExpression)e).Argument) + ")");
                case DbExpressionKind.IsNull:
                    return new Leaf("(" + Sql(((DbIsNullExpression)e).Argument) + " IS NULL)");
                case DbExpressionKind.Like:
                    {
                        var like = (DbLikeExpression)e;
                        var sql = "(" + Sql(like.Argument) + " LIKE " + Sql(like.Pattern);
                        if (like.Escape.ExpressionKind != DbExpressionKind.Null)
                        {
                            sql += " ESCAPE " + Sql(like.Escape);
                        }
                        return new Leaf(sql + ")");
                    }
                case DbExpressionKind.In:
                    {
                        var inExpression = (DbInExpression)e;
                        if (inExpression.List.Count == 0)
                        {
                            return new Leaf("FALSE");
                        }
                        return new Leaf("(" + Sql(inExpression.Item) + " IN (" + string.Join(", ", inExpression.List.Select(Sql)) + "))");
                    }
                case DbExpressionKind.Plus:
                    return Arithmetic(e, "+");
                case DbExpressionKind.Minus:
                    return Arithmetic(e, "-");
                case DbExpressionKind.Multiply:
                    return Arithmetic(e, "*");
                case DbExpressionKind.Divide:
                    return Arithmetic(e, "/");
                case DbExpressionKind.Modulo:
                    return Arithmetic(e, "%");
                case DbExpressionKind.UnaryMinus:
                    return new Leaf("(-" + Sql(((DbArithmeticExpression)e).Arguments[0]) + ")");
                case DbExpressionKind.Case:
                    {
                        var caseExpression = (DbCaseExpression)e;
                        var sql = new StringBuilder("CASE");
                        for (var i = 0; i < caseExpression.When.Count; i++)
                        {
                            sql.Append(" WHEN ").Append(Sql(caseExpression.When[i])).Append(" THEN ").Append(Sql(caseExpression.Then[i]));
                        }
                        sql.Append(" ELSE ").Append(Sql(caseExpression.Else)).Append(" END");
                        return new Leaf(sql.ToString());
                    }
                case DbExpressionKind.Cast:
                    return new Leaf("CAST(" + Sql(((DbCastExpression)e).Argument) + " AS " + StoreTypeName(e.ResultType) + ")");
                case DbExpressionKind.Function:
                    return new Leaf(Function((DbFunctionExpression)e));
                case DbExpressionKind.IsEmpty:
                    return new Leaf("NOT EXISTS (" + Render(Rel(((DbIsEmptyExpression)e).Argument)) + ")");
                case DbExpressionKind.Any:
                case DbExpressionKind.All:
                    {
                        var quantifier = (DbQuantifierExpression)e;
                        var select = Rel(quantifier.Input.Expression);
                        if (!select.TakesFilter)
                        {
                            select = Wrap(select);
                        }
                        string predicate;
                        using (Bind(quantifier.Input.VariableName, select.Row))
                        {
                            predicate = Sql(quantifier.Predicate);
                        }
                        if (e.ExpressionKind == DbExpressionKind.All)
                        {
                            predicate = "NOT (" + predicate + ")";
                        }
                        select.Where = select.Where == null ? predicate : "(" + select.Where + ") AND (" + predicate + ")";
                        return new Leaf((e.ExpressionKind == DbExpressionKind.All ? "NOT " : "") + "EXISTS (" + Render(select) + ")");
                    }
                case DbExpressionKind.Element:
                    {
                        var select = Rel(((DbElementExpression)e).Argument);
                        EnsureColumns(select);
                        if (select.Columns.Count != 1)
                        {
                            throw new NotSupportedException("A sub-query used as a value must give one column.");
                        }
                        return new Leaf("(" + Render(select) + ")");
                    }
                default:
                    throw new NotSupportedException("Expression " + e.ExpressionKind + " is not supported.");
            }
        }

        private Leaf Comparison(DbExpression e, string op)
        {
            var binary = (DbBinaryExpression)e;
            return new Leaf("(" + Sql(binary.Left) + " " + op + " " + Sql(binary.Right) + ")");
        }

        private Leaf Arithmetic(DbExpression e, string op)
        {
            var arguments = ((DbArithmeticExpression)e).Arguments;
            return new Leaf("(" + Sql(arguments[0]) + " " + op + " " + Sql(arguments[1]) + ")");
        }

        private string Function(DbFunctionExpression e)
        {
            var args = e.Arguments.Select(Sql).ToList();
            // Only the canonical Edm string functions and the two current-time functions listed
            // here are translated. Every other function throws NotSupportedException in this stub,
            // including canonical date-part and math functions such as Year or Abs, whereas the
            // public EntityFramework6.Npgsql provider translates those as well.
            switch (e.Function.NamespaceName == "Edm" ? e.Function.Name : null)
            {
                case "ToLower": return "lower(" + args[0] + ")";
                case "ToUpper": return "upper(" + args[0] + ")";
                case "Trim": return "btrim(" + args[0] + ")";
                case "LTrim": return "ltrim(" + args[0] + ")";
                case "RTrim": return "rtrim(" + args[0] + ")";
                case "Length": return "char_length(" + args[0] + ")";
                case "Concat": return "(" + args[0] + " || " + args[1] + ")";
                case "IndexOf": return "strpos(" + args[1] + ", " + args[0] + ")";
                case "Contains": return "(strpos(" + args[0] + ", " + args[1] + ") > 0)";
                case "StartsWith": return "(strpos(" + args[0] + ", " + args[1] + ") = 1)";
                case "EndsWith": return "(right(" + args[0] + ", char_length(" + args[1] + ")) = " + args[1] + ")";
                case "Substring": return "substr(" + args[0] + ", " + args[1] + ", " + args[2] + ")";
                case "Left": return "left(" + args[0] + ", " + args[1] + ")";
                case "Right": return "right(" + args[0] + ", " + args[1] + ")";
                case "CurrentDateTime": return "LOCALTIMESTAMP";
                case "CurrentUtcDateTime": return "(now() AT TIME ZONE 'UTC')";
                default:
                    throw new NotSupportedException("Function " + e.Function.FullName + " is not supported.");
            }
        }

        private string Constant(DbConstantExpression e)
        {
            if (constantsAsParameters)
            {
                var parameter = new NpgsqlParameter();
                parameter.ParameterName = "p" + Parameters.Count;
                parameter.NpgsqlDbType = NpgsqlServices.GetNpgsqlDbType(e.ResultType);
                parameter.Value = e.Value;
                Parameters.Add(parameter);
                return "@" + parameter.ParameterName;
            }
            var value = e.Value;
            var kind = ((PrimitiveType)e.ResultType.EdmType).PrimitiveTypeKind;
            switch (kind)
            {
                case PrimitiveTypeKind.Boolean:
                    return (bool)value ? "TRUE" : "FALSE";
                case PrimitiveTypeKind.Int32:
                    return "CAST(" + ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture) + " AS int4)";
                case PrimitiveTypeKind.Byte:
                case PrimitiveTypeKind.SByte:
                case PrimitiveTypeKind.Int16:
                case PrimitiveTypeKind.Int64:
                case PrimitiveTypeKind.Decimal:
                    return "CAST(" + ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture) + " AS " + StoreTypeName(e.ResultType) + ")";
                case PrimitiveTypeKind.Single:
                    return "CAST('" + ((float)value).ToString("R", CultureInfo.InvariantCulture) + "' AS float4)";
                case PrimitiveTypeKind.Double:
                    return "CAST('" + ((double)value).ToString("R", CultureInfo.InvariantCulture) + "' AS float8)";
                case PrimitiveTypeKind.String:
                    return "'" + ((string)value).Replace("'", "''") + "'";
                case PrimitiveTypeKind.Guid:
                    return "CAST('" + ((Guid)value).ToString("D") + "' AS uuid)";
                case PrimitiveTypeKind.DateTime:
                    return "CAST('" + ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.ffffff", CultureInfo.InvariantCulture) + "' AS timestamp)";
                case PrimitiveTypeKind.Time:
                    return "CAST('" + (((TimeSpan)value).Ticks / 10).ToString(CultureInfo.InvariantCulture) + " microseconds' AS interval)";
                case PrimitiveTypeKind.Binary:
                    return "CAST('\\x" + BitConverter.ToString((byte[])value).Replace("-", "") + "' AS bytea)";
                default:
                    throw new NotSupportedException("Constant of type " + kind + " is not supported.");
            }
        }

        internal static string StoreTypeName(TypeUsage type)
        {
            var primitive = type.EdmType as PrimitiveType;
            if (primitive == null)
            {
                throw new NotSupportedException("Type " + type.EdmType.Name + " has no PostgreSQL store type.");
            }
            switch (primitive.PrimitiveTypeKind)
            {
                case PrimitiveTypeKind.Boolean: return "bool";
                case PrimitiveTypeKind.Byte:
                case PrimitiveTypeKind.SByte:
                case PrimitiveTypeKind.Int16: return "int2";
                case PrimitiveTypeKind.Int32: return "int4";
                case PrimitiveTypeKind.Int64: return "int8";
                case PrimitiveTypeKind.Decimal: return "numeric";
                case PrimitiveTypeKind.Single: return "float4";
                case PrimitiveTypeKind.Double: return "float8";
                case PrimitiveTypeKind.String: return "text";
                case PrimitiveTypeKind.Guid: return "uuid";
                case PrimitiveTypeKind.DateTime: return "timestamp";
                case PrimitiveTypeKind.Time: return "interval";
                case PrimitiveTypeKind.Binary: return "bytea";
                default: throw new NotSupportedException("Type " + primitive.PrimitiveTypeKind + " has no PostgreSQL store type.");
            }
        }

        #endregion

        #region SELECT building

        // Binds a variable until the returned object is disposed (the previous binding comes back).
        private IDisposable Bind(string name, Sym value)
        {
            Sym previous;
            var hadPrevious = variables.TryGetValue(name, out previous);
            variables[name] = value;
            return new Unbind(() =>
            {
                if (hadPrevious)
                {
                    variables[name] = previous;
                }
                else
                {
                    variables.Remove(name);
                }
            });
        }

        private sealed class Unbind : IDisposable
        {
            private readonly Action action;

            public Unbind(Action action)
            {
                this.action = action;
            }

            public void Dispose()
            {
                action();
            }
        }

        private string NewAlias()
        {
            return "t" + (aliasCount++).ToString(CultureInfo.InvariantCulture);
        }

        private static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        private static string TableName(EntitySetBase set)
        {
            return Quote(set.Table ?? set.Name);
        }

        // A SELECT usable in a FROM list: the SELECT itself when it is only a table (or a join chain on the left),
        // else a sub-query.
        private Select FromItem(Select select, bool joinAllowed)
        {
            if (select.IsBare && select.From != null && (joinAllowed || !select.IsJoin))
            {
                return select;
            }
            return Wrap(select);
        }

        private Select Wrap(Select select)
        {
            EnsureColumns(select);
            var alias = NewAlias();
            return new Select { From = "(" + Render(select) + ") AS " + alias, Row = MapShape(select.Shape, alias) };
        }

        private void SetColumns(Select select, Sym value)
        {
            select.Columns = new List<KeyValuePair<string, string>>();
            select.Shape = Flatten(value, null, select.Columns, new HashSet<string>());
        }

        private void EnsureColumns(Select select)
        {
            if (select.Columns == null)
            {
                SetColumns(select, select.Row);
            }
        }

        private Sym Flatten(Sym value, string name, List<KeyValuePair<string, string>> columns, HashSet<string> used)
        {
            var leaf = value as Leaf;
            if (leaf != null)
            {
                var column = name ?? "X";
                if (column.Length > 60 || used.Contains(column))
                {
                    do
                    {
                        column = "C" + (++columnCount).ToString(CultureInfo.InvariantCulture);
                    }
                    while (used.Contains(column));
                }
                used.Add(column);
                columns.Add(new KeyValuePair<string, string>(column, leaf.Sql));
                return new Leaf(column);
            }
            var shape = new Rec();
            foreach (var field in ((Rec)value).Fields)
            {
                shape.Add(field.Key, Flatten(field.Value, name == null ? field.Key : name + "_" + field.Key, columns, used));
            }
            return shape;
        }

        private static Sym MapShape(Sym shape, string alias)
        {
            var leaf = shape as Leaf;
            if (leaf != null)
            {
                return new Leaf(alias + "." + Quote(leaf.Sql));
            }
            var row = new Rec();
            foreach (var field in ((Rec)shape).Fields)
            {
                row.Add(field.Key, MapShape(field.Value, alias));
            }
            return row;
        }

        private string Render(Select select)
        {
            EnsureColumns(select);
            var sql = new StringBuilder("SELECT ");
            if (select.Distinct)
            {
                sql.Append("DISTINCT ");
            }
            sql.Append(select.Columns.Count == 0 ? "1" : string.Join(", ", select.Columns.Select(c => c.Value + " AS " + Quote(c.Key))));
            if (select.From != null)
            {
                sql.Append(" FROM ").Append(select.From);
            }
            if (select.Where != null)
            {
                sql.Append(" WHERE ").Append(select.Where);
            }
            if (select.GroupBy != null)
            {
                sql.Append(" GROUP BY ").Append(select.GroupBy);
            }
            if (select.OrderBy != null)
            {
                sql.Append(" ORDER BY ").Append(select.OrderBy);
            }
            if (select.WithTies && select.OrderBy != null && select.Limit != null)
            {
                if (select.Offset != null)
                {
                    sql.Append(" OFFSET (").Append(select.Offset).Append(") ROWS");
                }
                sql.Append(" FETCH FIRST (").Append(select.Limit).Append(") ROWS WITH TIES");
            }
            else
            {
                if (select.Limit != null)
                {
                    sql.Append(" LIMIT ").Append(select.Limit);
                }
                if (select.Offset != null)
                {
                    sql.Append(" OFFSET ").Append(select.Offset);
                }
            }
            return sql.ToString();
        }

        #endregion
    }
}
