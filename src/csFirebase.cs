/*
 * Uploads a local file to a fixed Firebase Storage bucket, and downloads a file from it only when
 * needed, treating every object path as a child of buketurl. Upload only logs its progress and
 * outcome. Download first fetches the object's metadata, so a missing object is caught before any
 * transfer starts. It then compares the server update time with the local file's write time and
 * fetches the file only when the server copy is newer, reporting through an Action<bool> called
 * from a task continuation rather than through a return value.
 */
using System;
using UnityEngine;
using System.IO;
using System.Threading;

using Firebase.Storage;
using Gb = GameGlobals;

public class csFirebase : MonoBehaviour
{
    public string buketurl = "gs://trainer-bucket.example/";

    public void UploadFile(string UpLoadLocalFilePath, string uploadpath)
    {
        // Create a reference to the file you want to upload
        FirebaseStorage storage = FirebaseStorage.DefaultInstance;
        StorageReference storage_ref = storage.GetReferenceFromUrl(buketurl);

        StorageReference upload_ref = storage_ref.Child(uploadpath);

        // Starts the transfer without waiting, so the method returns before the upload ends; the
        // caller receives no result, only the log lines written by the progress handler and the
        // continuation.
        upload_ref.PutFileAsync(UpLoadLocalFilePath, null,
                new StorageProgress<UploadState>(state =>
                {
                    Debug.Log(string.Format(
                        "Progress: {0} of {1} bytes transferred.",
                        state.BytesTransferred,
                        state.TotalByteCount
                    ));
                }), CancellationToken.None, null).ContinueWith((System.Threading.Tasks.Task<StorageMetadata> resultTask) => {

                if (!resultTask.IsFaulted && !resultTask.IsCanceled)
            {
                    Debug.Log("Upload finished.");
                }
                else
                {
                    // A failed task wraps the storage error in an AggregateException, so the
                    // message is read from InnerException; a canceled task has no Exception, and
                    // the suffix is then empty.
                    Debug.Log("Upload failed: " + resultTask.Exception?.InnerException?.Message);
                }
            });
    }

    public void DownloadFile(string dnloadurl, string DownLocalFilePath, Action<bool> Output_Result )
    {
        FirebaseStorage storage = FirebaseStorage.DefaultInstance;
        StorageReference storage_ref = storage.GetReferenceFromUrl(buketurl);

        storage_ref.Child(dnloadurl).GetMetadataAsync().ContinueWith(task => //패스에 아무것도 없을시에 오류 가 발생 하므로 우선 패스 확인 하는 부분(파일명이 틀리면 거짓을 리턴한다)
        {
            if (!task.IsFaulted && !task.IsCanceled)
            {                                                              //금방 만들어서 1시간 3시간  시차가 발생 하는 것 이다 불편해서 수정
                var Storage_metadata = task.Result;

                bool NewDownLoad = false;

                if (File.Exists(DownLocalFilePath) == true)
                {
                    FileInfo LocalFileInfo = new FileInfo(DownLocalFilePath);
                    Debug.Log("로컬시간 :" + LocalFileInfo.LastWriteTime);
                    Debug.Log("서버시간 :" + Storage_metadata.CreationTimeMillis.ToLocalTime());

                    //서버 등록시간이 로컬 파일 사간보다 시간이 작으면 같은 파일이므로 시간이 크다면 새로운 버전으로 가정 하자.
                    if (Storage_metadata.UpdatedTimeMillis.AddMinutes(-3) <= LocalFileInfo.LastWriteTime.ToUniversalTime())
                    {
                        Debug.Log("같으니 받을 필요 없다.");
                    }
                    else
                    {
                        Debug.Log("다르다, 새로 갱신한다.");//파일 다운로드 실행
                        NewDownLoad = true;
                    }
                } else //로컬 버전 정보가 없다면.. 다운로드 
                {
                    NewDownLoad = true;  
                }

                // When the local copy is kept, Output_Result is not called at all; only a download
                // attempt or a metadata failure reports a value.
                if (NewDownLoad)
                {
                    // Writes over the existing local path; the empty progress handler discards
                    // progress reports.
                    storage_ref.Child(dnloadurl).GetFileAsync(DownLocalFilePath,
                                    new StorageProgress<DownloadState>(state =>
                                    {
                                    }), CancellationToken.None).ContinueWith(resultTask => {
                                        if (!resultTask.IsFaulted && !resultTask.IsCanceled)
                                        {
                                            Debug.Log("Download finished.");

                                            Output_Result.Invoke(true);
                                        }
                                        else
                                        {
                                            Output_Result.Invoke(false);
                                        }
                                    });
                }
            }
            else
            {
                //패스에 아무것도 없을시에 오류 가 발생 하므로 우선 패스 확인 하는 부분(파일명이 틀리면 거짓을 리턴한다)
                if (task.Exception?.InnerExceptions[0] is StorageException e && e.ErrorCode == StorageException.ErrorObjectNotFound)
                {
                    Debug.Log("파일이 없으요~");
                    Gb.bookqxcc_FsNotexist = true;
                    Gb.bookqxcc_idx = Gb.nbookcode;
                    Output_Result.Invoke(false);            //파일이 없을 경우 임으로 강제 업로드 조건 부여하기
                }
                else
                {
                    Output_Result.Invoke(false);
                }
            }
        });
    }

}
