global using Enums = SybeFen.Functions.Enums;
global using FtpConfig = SybeFen.Functions.Ftp.FtpConfig;
