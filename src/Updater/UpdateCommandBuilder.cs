/*
 * Gathers update settings through chained calls and builds an UpdateCommand from them. The builder
 * creates one CmdParams in its constructor. Each extension method writes one field of it, or sets
 * AppContext, and returns the same builder. Call With before Build; otherwise AppContext stays
 * null, and the command uses it on every interactive path.
 */
namespace AlriVex
{
    public class UpdateCommandBuilder : IUpdateCommandBuilder
    {
        private CmdParams _cmdParams;
        private AlriVex.AppContext _appContext;

        public CmdParams cmdParams { get => _cmdParams; set => _cmdParams = value; }
        public AlriVex.AppContext AppContext { get => _appContext; set => _appContext = value; }

        public UpdateCommandBuilder()
        {
            _cmdParams = new CmdParams();
        }

        public UpdateCommand Build()
        {
            // The command receives this same CmdParams instance, so changes made through the
            // builder after Build still reach the command.
            return new UpdateCommand(this._appContext, this._cmdParams);
        }
    }

    public static class UpdateCommandBuilderExtensions
    {
        public static IUpdateCommandBuilder WithHost(this IUpdateCommandBuilder builder, string host)
        {
            builder.cmdParams.Host = host;
            return builder;
        }

        public static IUpdateCommandBuilder TargetApp(this IUpdateCommandBuilder builder, string targetApp)
        {
            builder.cmdParams.AppName = targetApp;
            return builder;
        }

        public static IUpdateCommandBuilder SetAutoUpdate(this IUpdateCommandBuilder builder, bool autoUpdate)
        {
            builder.cmdParams.AutoUpdate = autoUpdate;
            return builder;
        }

        public static IUpdateCommandBuilder With(this IUpdateCommandBuilder builder, AlriVex.AppContext appContext)
        {
            builder.AppContext = appContext;
            return builder;
        }

        public static IUpdateCommandBuilder WithUrl(this IUpdateCommandBuilder builder, string url)
        {
            builder.cmdParams.Url = url;
            return builder;
        }
        public static IUpdateCommandBuilder SetRequires(this IUpdateCommandBuilder builder, string requires)
        {
            builder.cmdParams.Requires = requires;
            return builder;
        }
    }
    public interface IUpdateCommandBuilder
    {
        CmdParams cmdParams { get; set; }
        AlriVex.AppContext AppContext { get; set; }

        UpdateCommand Build();
    }
}
