-- Version of the scripts and resources in this package; AppManager runs this file after Lua starts.
Version = {
    version = "1.0.0",
    support = "1.0.0",
}

function Version.OnVersion()
    XDebug.Log("Version " .. Version.version .. ", support " .. Version.support)
end
