/*
 * Exercises the user service's offline login, password and language paths on a database that is
 * reset for each test, with services resolved through the formulation program's container.
 * RecordedUser stores a user whose password is a SHA-256 hash, together with an active licence
 * bound to one machine string. Each test then authenticates with the plain password and that
 * machine string. The tests cover the machine lock, blocking after wrong passwords, changing a
 * password, a mailed reset read back from a local SMTP receiver, and the stored language choice.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Web.Security;
using Resources.Languages;
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Repository;
using TELRAVIK.Domain.Services;
using TELRAVIK.Infrastructure.Hash;
using Xunit;

namespace TELRAVIK.Tests
{
  [Collection("Database")]
  public class UserTests
  {
    /// <summary>
    /// The licence is bound to this machine string. The copied-machine test passes a string that
    /// shares only the " - Disco12345" suffix, and that login is refused.
    /// </summary>
    private const string Machine = "WDC WD10EZEX - Disco12345";

    /// <summary>A new database holding a user, licence and machine as the login page records them after an online login.</summary>
    private static User RecordedUser()
    {
      TestDatabase.Reset();
      var user = new User
      {
        Id = 11, Username = "bia", Password = HashUtil.SHA256("Senha#123"), FirstName = "Bia", LastName = "Souza", Email = "bia@fazenda.br",
        PhoneNumber = "62 99999-0000", Enterprise = "Fazenda Boa Vista", Profile = ProfileEnum.USER, Status = StatusUserEnum.Active,
        CurrentLicense = new License { StartDate = DateTime.UtcNow.AddDays(-5), FinishDate = DateTime.UtcNow.AddDays(60), CreatedDate = DateTime.UtcNow, LicenseStatusTypeEnum = LicenseStatusTypeEnum.Active, LoginSerialNumber = Machine }
      };
      // The password is kept as its hash while every test passes "Senha#123" in plain text. The
      // licence spans from five days ago to sixty days ahead, so the current date falls inside it.
      TestServices.Get<IHistoryService>().CreateHistory(user);
      return user;
    }

    [Fact]
    public void RecordedUserLogsInOfflineOnItsMachineOnly()
    {
      User user = RecordedUser();
      var users = TestServices.Get<IUserService>();

      User authenticated = users.Authenticate("bia", "Senha#123", ApplicationEnum.Formulationn, Machine);
      Assert.Equal(user.Id, authenticated.Id);
      // A successful login sets LastLogin on the user's current licence.
      Assert.NotNull(TestServices.Get<ILicenseRepository>().GetCurrentLicenseByUserId(user.Id).LastLogin);

      // The same credentials from another machine string throw LicenseException. The block is also
      // written to the stored licence, not only reported.
      var copied = Assert.Throws<LicenseException>(() => users.Authenticate("bia", "Senha#123", ApplicationEnum.Formulationn, "other disk - Disco12345"));
      Assert.Equal(LicenseStatusTypeEnum.BlockedBySerialNumber, copied.LicenseStatusTypeEnum);
      Assert.Equal(LicenseStatusTypeEnum.BlockedBySerialNumber, TestServices.Get<ILicenseRepository>().GetCurrentLicenseByUserId(user.Id).LicenseStatusTypeEnum);
    }

    [Fact]
    public void WrongPasswordCountsAttemptsAndBlocksAtTheThird()
    {
      RecordedUser();
      var users = TestServices.Get<IUserService>();

      Assert.Throws<UnauthorizedAccessException>(() => users.Authenticate("bia", "Senha#124", ApplicationEnum.Formulationn, Machine));
      Assert.Throws<UnauthorizedAccessException>(() => users.Authenticate("bia", "Senha#125", ApplicationEnum.Formulationn, Machine));
      // Traced: the first two wrong attempts give UnauthorizedAccessException and the third gives
      // UserBlockedException. The following call with the right password is refused as well.
      Assert.Throws<UserBlockedException>(() => users.Authenticate("bia", "Senha#126", ApplicationEnum.Formulationn, Machine));
      Assert.Throws<UserBlockedException>(() => users.Authenticate("bia", "Senha#123", ApplicationEnum.Formulationn, Machine));
    }

    [Fact]
    public void PasswordIsChangedOnlyWithTheOldOne()
    {
      RecordedUser();
      var users = TestServices.Get<IUserService>();
      User logged = users.Authenticate("bia", "Senha#123", ApplicationEnum.Formulationn, Machine);

      var wrong = Assert.Throws<ValidationException>(() => users.UpdatePassword(logged, "Senha#999", "Nova#Senha9"));
      Assert.Equal(StringsWords.IncorrectPassword, wrong.Message);

      // The value UpdatePassword returns is assigned back to logged.Password before the new
      // password is used to log in.
      logged.Password = users.UpdatePassword(logged, "Senha#123", "Nova#Senha9");
      Assert.Equal(logged.Id, users.Authenticate("bia", "Nova#Senha9", ApplicationEnum.Formulationn, Machine).Id);
    }

    [Fact]
    public void ResetPasswordMailsANewPasswordThatLogsIn()
    {
      User user = RecordedUser();
      // The reset is run with one application-update record for Formulationn in the store.
      TestServices.Get<IApplicationUpdateRepository>().Create(new ApplicationUpdate(1, 0, 0, ApplicationEnum.Formulationn, DateTime.UtcNow, 0));
      // EmailUtil reads the SMTP host and port from the test assembly's App.config: the receiver listens there.
      using (var mailServer = new SmtpReceiver.SmtpReceiver(int.Parse(ConfigurationManager.AppSettings["Port"])))
      {
        // Mono's System.Web, on the first use of Membership (UserService.GeneratePassword), swaps in its web configuration
        // system, whose appSettings outside a web host are machine.config's only (on .NET, and in the web service that runs
        // this job, they stay the application's): let it swap now, then give ConfigurationManager the App.config back.
        FieldInfo configSystem = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
        object ownConfiguration = configSystem?.GetValue(null);
        Membership.GeneratePassword(8, 1);
        configSystem?.SetValue(null, ownConfiguration);

        // The user is looked up by e-mail address, and the new password reaches the test only
        // through the mail.
        TestServices.Get<IUserService>().ResetPassword("bia@fazenda.br", ApplicationEnum.Formulationn);

        SmtpReceiver.ReceivedMessage mail = mailServer.Messages.Single();
        Assert.Equal(new[] { "bia@fazenda.br" }, mail.Recipients);
        Assert.Equal(StringsWords.NutrisMartPasswordReset, mail.Subject);
        // The body is the PasswordReseted text with the new password in place {7}: cut it out between its two sides.
        string[] sides = string.Format(StringsWords.PasswordReseted, user.FullName, "\n", "\n", "\n", "\n", user.Username, "\n", "\0", "\n", "\n", null).Split('\0');
        // The expected sides were built with "\n" breaks, so the body's "\r\n" endings are
        // normalised first.
        string body = mail.Body.Replace("\r\n", "\n");
        Assert.True(sides.Length == 2 && body.StartsWith(sides[0]) && body.EndsWith(sides[1]), "The mail does not carry the new password: " + body);
        // The password starts right after the first side. Its length is the body length minus the
        // lengths of both sides.
        string password = body.Substring(sides[0].Length, body.Length - sides[0].Length - sides[1].Length);

        // Logging in with the extracted text shows that it is the password now in use.
        Assert.Equal(user.Id, TestServices.Get<IUserService>().Authenticate("bia", password, ApplicationEnum.Formulationn, Machine).Id);
      }
    }

    [Fact]
    public void ChosenLanguageIsTheLastCultureName()
    {
      User user = RecordedUser();
      var users = TestServices.Get<IUserService>();
      Language languages = TestServices.Get<ILanguageService>().GetCulturesNames();
      // Exactly two cultures are offered, in this order.
      Assert.Equal(new[] { "pt-BR", "es-ES" }, languages.CulturesNames.Keys);

      // The value stored under "es-ES" is passed, and GetLastCultureName gives back the key
      // "es-ES".
      users.UpdateLanguage(user, languages.CulturesNames["es-ES"]);
      Assert.Equal("es-ES", users.GetLastCultureName());
    }
  }
}
