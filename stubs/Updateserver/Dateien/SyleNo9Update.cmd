@echo off
echo Stand-in installer of the update server (stubs/Updateserver): installs nothing.
pause
exit /b
RЭ>aU?]eЁFT	\xЂ~ПюН}р‰vлХP©™$)њ]wѓ.OНM2X‡lЯ«зtЅ0qЎj ¦x