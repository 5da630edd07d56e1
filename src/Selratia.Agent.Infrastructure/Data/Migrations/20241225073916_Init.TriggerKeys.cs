using System;
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations;
using Microsoft.EntityFrameworkCore.Migrations.Operations.Builders;

#nullable disable

namespace Selratia.Agent.Infrastructure.Data.Migrations;

public partial class Init : Migration
{
    private static void SimpleTriggersConstraints<TColumns>(CreateTableBuilder<TColumns> table)
    {
        table.PrimaryKey("PK_QRTZ_SIMPLE_TRIGGERS", TriggerKey<TColumns>());
        table.ForeignKey(
            name: "FK_QRTZ_SIMPLE_TRIGGERS_QRTZ_TRIGGERS_SCHED_NAME_TRIGGER_NAME_TRIGGER_GROUP",
            columns: TriggerKey<TColumns>(),
            principalTable: "QRTZ_TRIGGERS",
            principalColumns: new[] { "SCHED_NAME", "TRIGGER_NAME", "TRIGGER_GROUP" },
            onDelete: ReferentialAction.Cascade);
    }

    private static Expression<Func<TColumns, object>> TriggerKey<TColumns>()
    {
        var key = new
        {
            SCHED_NAME = default(OperationBuilder<AddColumnOperation>),
            TRIGGER_NAME = default(OperationBuilder<AddColumnOperation>),
            TRIGGER_GROUP = default(OperationBuilder<AddColumnOperation>)
        };
        var keyType = key.GetType();
        var x = Expression.Parameter(typeof(TColumns), "x");
        var names = new[] { "SCHED_NAME", "TRIGGER_NAME", "TRIGGER_GROUP" };
        var arguments = Array.ConvertAll(names, name => (Expression)Expression.Property(x, name));
        var members = Array.ConvertAll(names, name => (MemberInfo)keyType.GetProperty(name));
        return Expression.Lambda<Func<TColumns, object>>(
            Expression.New(keyType.GetConstructors()[0], arguments, members), x);
    }
}
