@echo off
echo Stand-in installer of the update server (stubs/Updateserver): installs nothing.
pause
exit /b
­¹ú÷“d8ÎIl&péxÌÂHˆº¦ÀP¹—¿úÚó’sŠjÙQ¢ _²¬,¤sßB•Cªt MW‰J¼O&