/*
 * Handles license requests coming from the local listener: listing stored licenses, registering an
 * application by serial number or by user credentials, creating an offline grace-period license,
 * revoking a license and storing a serial. Registration and revocation call the remote connection
 * service first and only then change the local licenses repository, whose records are looked up by
 * client id and secret key. The serial repository is kept in step with the licenses: a successful
 * activation stores the serial or credentials string, and removing the last license blanks it.
 * Each public method except GetLicenses turns exceptions into an ApplicationResponse whose
 * ResponseType and Message tell the caller what happened.
 */
using System;
using ElreNix.Interfaces;
using ElreNix.Interfaces.Services;
using ElreNix.Model.Exceptions;
using ElreNix.Model.Messaging.Applications;
using ElreNix.Model.Messaging.Applications.Enum;
using ElreNix.Model.Messaging.Internal;
using ElreNix.Model.Messaging.Internal.Enum;
using ElreNix.Model.Messaging.Remote;
using ElreNix.Model.Messaging.Remote.Api;
using ElreNix.Model.Storing;
using ElreNix.Model.Storing.Enum;
using ElreNix.Services.LicensesRepository;
using ElreNix.Services.RemoteConnectionManager;
using ElreNix.Services.SerialRepository;
using log4net;

namespace ElreNix.Services.InternalLicenseManager
{
    /// <summary>
    /// The listener keeps one instance and calls it from a separate task for each connection, so
    /// concurrent requests share the same three repository and service objects.
    /// </summary>
    public  class InternalLicenseManager: IInternalLicenseManagerService
    {
        private readonly ILocalLicensesRepository licensesRepository;
        private readonly ISerialRepository serialRepository;
        private readonly IRemoteConnectionService remoteConnectionService;

        private readonly ILog logger = LogManager.GetLogger(typeof(InternalLicenseManager));

        /// <summary>
        /// Builds its own concrete dependencies, so each instance works against its own
        /// LocalLicensesRepository, RemoteConnectionManager and SerialRepository objects.
        /// </summary>
        public InternalLicenseManager()
        {
            licensesRepository = new LocalLicensesRepository();
            remoteConnectionService = new RemoteConnectionManager.RemoteConnectionManager();
            serialRepository = new SerialRepository.SerialRepository();
        }

        /// <summary>
        /// Always reports Success with whatever the repository returns for the GUI; there is no
        /// catch here, so a repository exception reaches the caller.
        /// </summary>
        public GetLicensesResponse GetLicenses()
        {
            var licensesGui = licensesRepository.GetGuiLicenseInformations();

            GetLicensesResponse response = new GetLicensesResponse()
            {
                ResponseType = ResponseType.Success,
                Licenses = licensesGui
            };

           return response;
        }

        /// <summary>
        /// The local record is removed on every path except three: there is no matching license,
        /// the license is a grace-period one, or the failure signals no connection (an
        /// HttpRequestException inside an AggregateException, or a SetGracePeriodException). In
        /// those cases the license stays, so the request can be repeated once online.
        /// </summary>
        public ApplicationResponse RevokeLicense(ApplicationRequest request)
        {
            try
            {
                LicenseInformation localLicense = licensesRepository.GetByClientIdAndSecret(request.ClientId,
                    request.SecretKey);
                // A missing license ends the call before anything remote or local is touched.
                if (localLicense == null)
                {
                    return new ApplicationResponse()
                    {
                        ResponseType = ResponseType.Error,
                        Message = "License doesn't exist",
                    };
                }
                // Grace-period licenses are stored without access or refresh tokens (see
                // SetGracePeriod), so nothing can be sent to the server and they fall through to
                // the offline error below.
                if (localLicense.CredentialsType != CredentialsType.GracePeriod)
                {
                    AccessTokenRequest request1 = new AccessTokenRequest()
                    {
                        ClientId = request.ClientId,
                        SecretKey = request.SecretKey,
                        AccessToken = localLicense.AccessToken,
                        RefreshToken = localLicense.RefreshToken,
                        SerialNumber = localLicense.SerialNumber,
                    };

                    ApplicationResponse response = remoteConnectionService.RevokeLicense(request1);

                    // A non-success answer from the server still removes the local license; the
                    // server's own response, with its type and message, is passed back unchanged.
                    if (response.ResponseType != ResponseType.Success)
                    {
                        RemoveLicense(request);
                        return response;
                    }

                    RemoveLicense(request);

                    return new ApplicationResponse()
                    {
                        ResponseType = ResponseType.Success
                    };

                }

                return new ApplicationResponse()
                {
                    ResponseType = ResponseType.Error,
                    Message = "License cannot be revoked offline. Please connect to the internet."
                };
            }
            catch (AggregateException e)
            {
                // Only a connection failure keeps the local license; any other wrapped failure is
                // logged, removes the license and reports Fatal.
                if (e.InnerException is System.Net.Http.HttpRequestException)
                {
                    return new ApplicationResponse()
                    {
                        ResponseType = ResponseType.Error,
                        Message = "License cannot be revoked offline. Please connect to the internet."
                    };
                }
                else
                {
                    RemoveLicense(request);
                    logger.Error(e.Message, e);
                    return new ApplicationResponse()
                    {
                        ResponseType = ResponseType.Fatal,
                        Message = "Unable to validate the license",
                    };
                }
            }
            catch (SetGracePeriodException)
            {
                // Like the offline case, this leaves the local license in place.
                return new ApplicationResponse()
                {
                    ResponseType = ResponseType.Error,
                    Message = "Check your internet connection",
                };
            }
            catch (BadRequestException e)
            {
                // A rejected request removes the local license, just as an unexpected exception
                // does below.
                RemoveLicense(request);
                logger.Error(e.Message, e);
                return new ApplicationResponse()
                {
                    ResponseType = ResponseType.Fatal,
                    Message = "Unable to validate the license",
                };
            }
            catch (Exception e)
            {
                RemoveLicense(request);
                logger.Error(e.Message,e);
                return new ApplicationResponse()
                {
                    ResponseType = ResponseType.Fatal,
                    Message = "Unable to validate the license",
                };
            }
        }

        /// <summary>
        /// Any failure, including a null SerialNumber, which throws inside
        /// SerialRepository.SaveSerial, is logged and returned as Error instead of being thrown.
        /// </summary>
        public ApplicationResponse SaveSerial(SaveSerialRequest request)
        {
            try
            {
                serialRepository.SaveSerial(request.SerialNumber);

                return new ApplicationResponse()
                {
                    ResponseType = ResponseType.Success,
                };
            }
            catch (Exception e)
            {
                logger.Error(e.Message, e);
                return new ApplicationResponse()
                {
                    ResponseType = ResponseType.Error,
                    Message = "elreNix was unable to save serial."
                };
            }
        }

        /// <summary>
        /// Looks the license up once and passes the result to the chosen path. For
        /// CreateGracePeriod it prevents duplicates; for Credentials and Serial it decides, after a
        /// successful activation, between Update and AddNew.
        /// </summary>
        public ApplicationResponse RegisterApplication(RegisterApplicationRequest request)
        {
            var isExist = licensesRepository.GetByClientIdAndSecret(request.ClientId, request.SecretKey);
            switch (request.InternalRequestType)
            {
                case InternalRequestType.CreateGracePeriod:
                {
                    // A grace-period license is created only when no license with this client id
                    // and secret exists; otherwise nothing is stored.
                    return isExist == null ? SetGracePeriod(request) : new ApplicationResponse()
                    {
                        ResponseType = ResponseType.Error,
                        Message = "License already exist",
                    };
                }
                case InternalRequestType.Credentials:
                {
                    return RegisterByCredentials(request, isExist != null);

                }
                
                 
                case InternalRequestType.Serial:
                {
                    return RegisterBySerial(request, isExist != null);

                }
            
                // Any InternalRequestType other than the three handled ones returns Error without
                // touching storage.
                default:
                {
                  return new ApplicationResponse()
                  {
                      ResponseType = ResponseType.Error,
                      Message = "Unknown request type",
                  };
                }
            }
        }


       
        /// <summary>
        /// Deletes and commits the record, then checks what is left. When no licenses remain,
        /// SaveSerial with an empty string clears the stored serial; in SerialRepository this
        /// blanks both the plain serial file and the encrypted credentials file.
        /// </summary>
        private void RemoveLicense(ApplicationRequest request)
        {
            licensesRepository.Delete(request.ClientId,request.SecretKey);
            licensesRepository.SaveChanges();

            if (licensesRepository.GetAllLicenseInformations().Count == 0)
            {
                serialRepository.SaveSerial(string.Empty);
            }
        }

        /// <summary>
        /// Activates the serial remotely, stores the serial, then writes a Serial-type license with
        /// the returned tokens and validity dates. licenseExist, computed by RegisterApplication,
        /// selects Update or AddNew.
        /// </summary>
        private ApplicationResponse RegisterBySerial(RegisterApplicationRequest request, bool licenseExist)
        {
            try
            {
    

                SerialActivationRequest request1 = new SerialActivationRequest()
                {
                    ClientId = request.ClientId,
                    SecretKey = request.SecretKey,
                    SerialNumber = request.SerialNumber,
                };

                var response = remoteConnectionService.SerialActivation(request1);

                var serialNumber = request.SerialNumber;
                // The serial is stored before the license record is written. Because it has no
                // "/", SerialRepository puts it in the plain serial file.
                serialRepository.SaveSerial(serialNumber);


                LicenseInformation license = new LicenseInformation()
                {
                    AccessToken = response.AccessTokenRemoteResponse.AccessToken,
                    RefreshToken = response.AccessTokenRemoteResponse.RefreshToken,
                    ClientId = request.ClientId,
                    ClientSecret = request.SecretKey,
                    CredentialsType = CredentialsType.Serial,
                    SerialNumber = request.SerialNumber,
                    ValidUntil = response.LicenseInfoRemoteResponse.ValidUntil,
                    ValidForUpdatesUntil = response.LicenseInfoRemoteResponse.ValidForUpdatesUntil,

                };
                if (licenseExist)
                {
                    licensesRepository.Update(license);

                }
                else
                {
                    licensesRepository.AddNew(license);
                }
                licensesRepository.SaveChanges();

                return new ApplicationResponse()
                {
                    ResponseType = ResponseType.Success
                };
            }
            catch (SetGracePeriodException)
            {
                // This exception turns the registration into a grace-period license that holds
                // only the client id and secret, answered as Fatal with the default sync message.
                return SetGracePeriod(request);
            }
            catch (BadRequestException e)
            {
                logger.Error(e.Message, e);
                return new ApplicationResponse()
                {
                    ResponseType = ResponseType.Error,
                    Message = "Unable to validate the license",
                };
            }
            catch (AggregateException e)
            {
                // The licenseExist branch is tested first because the second condition alone also
                // matches it. With an existing license, a grace-period license is added and the
                // offline message is returned as Fatal; with none, nothing is stored and Error is
                // returned.
                if (e.InnerException is System.Net.Http.HttpRequestException && licenseExist)
                {
                    return SetGracePeriod(request, "License cannot be validated offline. Please connect to the internet.");
                }
                else if(e.InnerException is System.Net.Http.HttpRequestException)
                {
                    return new ApplicationResponse()
                    {
                        ResponseType = ResponseType.Error,
                        Message = "License cannot be validated offline. Please connect to the internet.",
                    };
                }
                else
                {
                    logger.Error(e.Message, e);
                    return new ApplicationResponse()
                    {
                        ResponseType = ResponseType.Error,
                        Message = "Unable to validate the license",
                    };
                }
            }
            catch (Exception e)
            {
                logger.Error(e.Message,e);
                return new ApplicationResponse()
                {
                    ResponseType = ResponseType.Error,
                    Message = "Unable to validate the license",
                };
            }
        }

        /// <summary>
        /// Follows the same flow and error handling as RegisterBySerial, but activates with user
        /// name and password and stores a Credentials-type license that keeps both.
        /// </summary>
        private ApplicationResponse RegisterByCredentials(RegisterApplicationRequest request, bool licenseExist)
        {
            try
            {
                CredetialsActivationRequest request1 = new CredetialsActivationRequest()
                {
                    ClientId = request.ClientId,
                    SecretKey = request.SecretKey,
                    UserName = request.UserName,
                    Password = request.Password,
                };


                ActivationResponse response = remoteConnectionService.CredentialsActivation(request1);


                // Joins user name and password with a slash, e.g. "user" and "pass" give
                // "user/pass". The slash makes SerialRepository encrypt the value into the
                // credentials file instead of the plain serial file, and the GetSerial command
                // later returns only "user".
                var serialNumber = $"{request.UserName}/{request.Password}";
                serialRepository.SaveSerial(serialNumber);


                LicenseInformation license = new LicenseInformation()
                {
                    AccessToken = response.AccessTokenRemoteResponse.AccessToken,
                    RefreshToken = response.AccessTokenRemoteResponse.RefreshToken,
                    ClientId = request.ClientId,
                    ClientSecret = request.SecretKey,
                    CredentialsType = CredentialsType.Credentials,
                    UserName = request.UserName,
                    Password = request.Password,
                    ValidUntil = response.LicenseInfoRemoteResponse.ValidUntil,
                    ValidForUpdatesUntil = response.LicenseInfoRemoteResponse.ValidForUpdatesUntil,
                };
                if (licenseExist)
                {
                    licensesRepository.Update(license);
                }
                else
                {
                    licensesRepository.AddNew(license);
                }
                licensesRepository.SaveChanges();

                return new ApplicationResponse()
                {
                    ResponseType = ResponseType.Success
                };
            }
            catch (SetGracePeriodException)
            {
                return SetGracePeriod(request);
            }
            catch (BadRequestException e)
            {
                logger.Error(e.Message, e);
                return new ApplicationResponse()
                {
                    ResponseType = ResponseType.Error,
                    Message = "Unable to validate the license",
                };
            }
            catch (AggregateException e)
            {
                if (e.InnerException is System.Net.Http.HttpRequestException && licenseExist)
                {
                    return SetGracePeriod(request, "License cannot be validated offline. Please connect to the internet.");
                }
                else if (e.InnerException is System.Net.Http.HttpRequestException)
                {
                    return new ApplicationResponse()
                    {
                        ResponseType = ResponseType.Error,
                        Message = "License cannot be validated offline. Please connect to the internet.",
                    };
                }
                else
                {
                    logger.Error(e.Message, e);
                    return new ApplicationResponse()
                    {
                        ResponseType = ResponseType.Error,
                        Message = "Unable to validate the license",
                    };
                }
            }
            catch (Exception e)
            {
                logger.Error(e.Message, e);
                return new ApplicationResponse()
                {
                    ResponseType = ResponseType.Error,
                    Message = "Unable to validate the license",
                };
            }
        }

        /// <summary>
        /// Stores a license with only ClientId, ClientSecret and the GracePeriod type, so it has no
        /// tokens, serial or validity dates, and it always goes through AddNew. The response is
        /// Fatal even though the license was saved. A non-empty text replaces the default message;
        /// null or "" keeps the default.
        /// </summary>
        private ApplicationResponse SetGracePeriod(ApplicationRequest request,string text=null)
        {
 
          var license = new LicenseInformation()
            {
                ClientId = request.ClientId, 
                ClientSecret = request.SecretKey,
                CredentialsType = CredentialsType.GracePeriod
            };

            licensesRepository.AddNew(license);
            licensesRepository.SaveChanges();


            return new ApplicationResponse()
            {
                ResponseType = ResponseType.Fatal,
                Message = string.IsNullOrEmpty(text) ? "License is created but needs to sync with server. Please check your internet connection." : text
            };
        }
    }
}
